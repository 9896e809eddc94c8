/*
 * Builds a Cuboid interactively and lets its handles edit it afterwards. A state machine drives
 * creation: in TwoCornersMode the user places a first point, then a second point on a plane that
 * spans a base rectangle, then a height. TwoEdgesMode inserts a third point, so the first two
 * points fix the width and the third fixes the depth. PointMoved and PointConfirmed feed the
 * shared fields _first, _second, _third and _plane into UpdatePositionAndSize, which writes the
 * node transformation, the geometry HalfSize and EditorData. OnStateChanged adds and removes the
 * height working plane and, at EndState, moves the geometry transformation onto the node. Nine
 * manipulation nodes (four corners, four edge midpoints, one height handle) are laid out by
 * UpdateManipulationNodes and turned back into size and translation by
 * UpdateManipulatedNodeGeometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.WorkingPlane.D3;
using Helper = LorsaRa.Modelling.Scene.Helper;
using Plane = LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane;
using PropertyHelper = LorsaRa.Common.PropertyDefinitions.Helper;
using NodesHelper = LorsaRa.Modelling.Scene.Nodes.Helper;
using ISceneViewerHost = LorsaRa.Modelling.Scene.ISceneViewerHost<LorsaRa.Math.LinearAlgebra.Vector3>;

namespace LorsaRa.Modelling.Scene.D3.Factories
{
    /// <summary>
    /// Creation points live in the node's parent space, because every cursor reading comes from the
    /// CursorPosition/NormalRelativeToCreatedNode helpers.
    /// </summary>
    public class CuboidNodeFactory : GeometryNodeFactory<Cuboid>
    {
        /// <summary>
        /// First picked point. It is reset to the cursor while in BeginState, and during
        /// HeightState its Y component is overwritten by PointConfirmed.
        /// </summary>
        private Vector3 _first;
        /// <summary>
        /// Second point, always projected onto _plane before it is used.
        /// </summary>
        private Vector3 _second;
        /// <summary>
        /// Third point, used only in TwoEdgesMode. It may be adjusted by reference inside
        /// GetWidthAndDepthWithOriginInCenter.
        /// </summary>
        private Vector3 _third;
        /// <summary>
        /// Base plane. It is created on the first confirmed point, re-guessed while the second
        /// point moves, and re-oriented in ThirdPointState. Its normal also orients the height
        /// working plane.
        /// </summary>
        private Plane _plane;

        public CuboidNodeFactory()
        {
        }

        public override string Name => ResourceValue<string>.GetValue("Cuboid");

        /// <summary>
        /// The editable fields follow the current state. A position is offered while points are
        /// placed, width and/or depth while the base is sized, and height last.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                if (ActiveFactoryMode == FactoryMode.TwoCornersMode)
                {
                    if (StateMachine.State == BeginState)
                    {
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty);
                    }
                    else if (StateMachine.State == SecondPointState)
                    {
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.WidthProperty);
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.DepthProperty);
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty);
                    }
                    else if (StateMachine.State == HeightState)
                    {
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.HeightProperty);
                    }
                }
                else
                {
                    // In TwoEdgesMode, SecondPointState offers width and position, and
                    // ThirdPointState offers depth and position.
                    if (StateMachine.State == BeginState)
                    {
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty);
                    }
                    else if (StateMachine.State == SecondPointState)
                    {
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.WidthProperty);
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty);
                    }
                    else if (StateMachine.State == SecondPointState || StateMachine.State == ThirdPointState)
                    {
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.DepthProperty);
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.PositionProperty);
                    }
                    else if (StateMachine.State == HeightState)
                    {
                        yield return PropertyHelper.SubProperty(EditorDataProperty, EditorData<Vector3>.HeightProperty);
                    }
                }
            }
        }

        public override string Id => "Cuboid";

        /// <summary>
        /// Maps a dragged corner handle to the TransformedCorners index of the corner that stays
        /// fixed, for example 0 to 6 and 3 to 5. UpdateManipulatedNodeGeometry calls it only for
        /// indexes 0 to 3. Any index outside 0 to 7 throws.
        /// </summary>
        public static int GetAnchorNodeIndex(int changedNodeIndex)
        {
            switch (changedNodeIndex)
            {
            case 0:
                return 6;
            case 1:
                return 7;
            case 2:
                return 4;
            case 3:
                return 5;
            case 4:
                return 2;
            case 5:
                return 3;
            case 6:
                return 4;
            case 7:
                return 1;
            default:
                throw new Exception();
            }
        }

        /// <summary>
        /// Pairs the edge-midpoint handles across the base: 4 with 6 and 5 with 7.
        /// UpdateManipulationNodes places 4 between corners 0 and 1 and 6 between corners 2 and 3,
        /// so each pair faces each other. Other indexes throw.
        /// </summary>
        public static int GetEdgeCenterAnchorNodeIndex(int changedNodeIndex)
        {
            switch (changedNodeIndex)
            {
            case 4:
                return 6;
            case 5:
                return 7;
            case 6:
                return 4;
            case 7:
                return 5;
            default:
                throw new Exception();
            }
        }

        /// <summary>
        /// Helper.GetSize returns the extent between the two points and the center offset. For
        /// example, an extent of (4,2,6) gives a half size of (2,1,3). A null return means the
        /// center did not move by more than about 3e-8.
        /// </summary>
        public static ITransformation<Vector3, double> UpdatePositionAndSizeFromManipulationNodes(
            ITransformation<Vector3, double> transformation,
            out Size3 halfSize, Vector3 first, Vector3 second)
        {
            Vector3 vector = Helper.GetSize(first, second, OriginLocation3D.Center, out var translation);

            halfSize = vector.IsZero 
                ? Size3.Zero 
                : new Size3(vector.X1 / 2.0, vector.X2 / 2.0, vector.X3 / 2.0);

            if (translation.NormSquared < 1e-15)
            {
                return null;
            }

            // The offset is taken through the transformation as a vector, so no translation part
            // is added. When transformation is null, the raw local offset is used.
            transformation?.TransformVector(ref translation);
            return MatrixD3.Translation(translation);
        }

        /// <summary>
        /// Converts a dragged handle back into geometry. It writes geometry.HalfSize and returns a
        /// translation for the node, or null when the center must not move. The index ranges follow
        /// the order used in CreateManipulationNodes.
        /// </summary>
        public override ITransformation<Vector3, double> UpdateManipulatedNodeGeometry(
            ITransformation<Vector3, double> inverseGlobalTransformation,
            ITransformation<Vector3, double> transformation,
            Cuboid geometry, List<ISceneNode<Vector3>> manipulationNodes,
            int changedNodeIndex)
        {
            if (changedNodeIndex < 4)
            {
                // xyz-point.
                int anchorNodeIndex = GetAnchorNodeIndex(changedNodeIndex);

                Vector3 changedPoint = Vector3.Zero;
                // The handle's position is the image of the origin under its global
                // transformation.
                manipulationNodes[changedNodeIndex].GlobalTransformation.TransformPoint(ref changedPoint);

                Vector3 anchorPoint = geometry.TransformedCorners[anchorNodeIndex];

                // The anchor corner is passed through the inverse's Inverse and then through the
                // inverse itself before the size is computed from the two points.
                inverseGlobalTransformation?.Inverse?.TransformPoint(ref anchorPoint);

                inverseGlobalTransformation?.TransformPoint(ref changedPoint);
                inverseGlobalTransformation?.TransformPoint(ref anchorPoint);

                transformation = UpdatePositionAndSizeFromManipulationNodes(transformation, out var t,
                    changedPoint, anchorPoint);
                geometry.HalfSize = t;
                return transformation;
            }

            if (changedNodeIndex < 8)
            {
                // Middle of edges.
                int anchorNodeIndex = GetEdgeCenterAnchorNodeIndex(changedNodeIndex);

                // For edge handles, both the dragged midpoint and the opposite midpoint are read
                // from the live handle nodes, not from the geometry.
                Vector3 changedPoint = manipulationNodes[changedNodeIndex].GlobalTransformation.ToMatrixD3().Offset;
                Vector3 anchorPoint = manipulationNodes[anchorNodeIndex].GlobalTransformation.ToMatrixD3().Offset;

                // When the geometry carries its own transformation, both points are first brought
                // into the geometry's untransformed frame, so that the axis projection in
                // ProcessMovedEdgeCenter works along E1/E3.
                if (geometry.Transformation != null)
                {
                    geometry.InverseTransformation.TransformPoint(ref changedPoint);
                    geometry.InverseTransformation.TransformPoint(ref anchorPoint);
                }

                var dir = Vector3.E1;
                inverseGlobalTransformation?.Inverse.TransformPoint(ref dir);

                inverseGlobalTransformation?.TransformPoint(ref changedPoint);
                inverseGlobalTransformation?.TransformPoint(ref anchorPoint);

                // Handle 4 resizes along +Z. The node is then shifted by twice the change in half
                // depth. For example, a half depth going from 1 to 1.5 gives a shift of (0,0,1).
                if (changedNodeIndex == 4)
                {
                    double depth = geometry.HalfSize.Depth;
                    geometry.HalfSize = ProcessMovedEdgeCenter(changedPoint, anchorPoint, (Vector3)geometry.HalfSize, Vector3.E3);

                    var t = new Vector3(0, 0, (geometry.HalfSize.Depth - depth) * 2.0);
                    transformation?.TransformVector(ref t);

                    transformation = MatrixD3.Translation(t);
                    return transformation;
                }

                // Handles 5 and 6 resize without moving the node, so only HalfSize changes.
                if (changedNodeIndex == 5)
                {
                    geometry.HalfSize = ProcessMovedEdgeCenter(changedPoint, anchorPoint, (Vector3)geometry.HalfSize, Vector3.E1);
                    return null;
                }

                if (changedNodeIndex == 6)
                {
                    geometry.HalfSize = ProcessMovedEdgeCenter(changedPoint, anchorPoint, (Vector3)geometry.HalfSize, Vector3.E3Negated);
                    return null;
                }

                // Handle 7 resizes along -X, and the node shifts by twice the shrinkage in half
                // width. For example, a half width going from 2 to 1.5 gives a shift of (1,0,0).
                if (changedNodeIndex == 7)
                {
                    double width = geometry.HalfSize.Width;
                    geometry.HalfSize = ProcessMovedEdgeCenter(changedPoint, anchorPoint, (Vector3)geometry.HalfSize, Vector3.E1Negated);

                    var t = new Vector3((width - geometry.HalfSize.Width) * 2.0, 0, 0);
                    transformation?.TransformVector(ref t);

                    transformation = MatrixD3.Translation(t);
                    return transformation;
                }

                return null;
            }

            // Height manipulation.
            Vector3 point2 = manipulationNodes[changedNodeIndex].GlobalTransformation.ToMatrixD3().Offset;
            // For the height handle at index 8, the local Y of the handle is taken as the full
            // height. A handle at Y = 3 gives a half height of 1.5, and width and depth are kept.
            inverseGlobalTransformation?.TransformPoint(ref point2);

            Size3 hs = geometry.HalfSize;
            hs.Height = point2.X2 / 2.0;
            geometry.HalfSize = hs;

            return null;
        }

        protected override void CreateManipulationNodes(ITransformation<Vector3, double> globalTransformation,
            Cuboid geometry, List<ISceneNode<Vector3>> manipulationNodes)
        {
            // If either template is missing, no handles are created. The list then stays short,
            // and the index-based code elsewhere must not run against it.
            if (ManipulationNodeTemplate == null || EdgeMidPointTemplate == null)
            {
                return;
            }

            // Indexes 0 to 3 are corner handles. The index order is shared with
            // UpdateManipulationNodes and UpdateManipulatedNodeGeometry and must not change.
            for (int i = 0; i < 4; ++i)
            {
                // xyz-points.
                manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault());
            }

            // Indexes 4 to 7 are edge-midpoint handles.
            for (int i = 0; i < 4; ++i)
            {
                // Middle of edges.
                var node = EdgeMidPointTemplate.CloneOrDefault();
                manipulationNodes.Add(node);
            }
            
            // Height.
            manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault());
        }

        protected override Cuboid CreateGeometry()
        {
            return new Cuboid();
        }

        /// <summary>
        /// Live preview while the cursor moves. Points are not stored for good here; PointConfirmed
        /// does that. When EditorData has a fixed position, cursor tracking is skipped.
        /// </summary>
        protected override void PointMoved()
        {
            if (ActiveFactoryMode == FactoryMode.TwoCornersMode)
            {
                if (StateMachine.State == BeginState)
                {
                    if (!EditorData.IsPositionFixed)
                    {
                        Vector3 position = CursorPositionRelativeToCreatedNode();

                        // Collapsing all points onto the cursor keeps the preview from spanning a
                        // rectangle before the first point is confirmed.
                        _first = _second = position;
                        EditorData.SetPosition(position);
                    }
                }
                else if (StateMachine.State == SecondPointState)
                {
                    if (!EditorData.IsPositionFixed)
                    {
                        // The plane through _first is re-guessed from the cursor point and normal,
                        // and the cursor is projected onto it, so _second always lies on the base
                        // plane.
                        Helper.TryGuessPlane(_first, CursorPositionRelativeToCreatedNode(), 
                            CursorNormalRelativeToCreatedNode(), ref _plane);
                        _second = ProjectCursorPositionToPlane(_plane);
                        UpdatePositionAndSize();
                    }
                }
                else if (StateMachine.State == HeightState)
                {
                    UpdatePositionAndSize();
                }
            }
            else
            {
                if (StateMachine.State == BeginState)
                {
                    if (!EditorData.IsPositionFixed)
                    {
                        Vector3 position = CursorPositionRelativeToCreatedNode();

                        _first = _second = _third = position;
                        EditorData.SetPosition(position);
                    }
                }
                else if (StateMachine.State == SecondPointState)
                {
                    if (!EditorData.IsPositionFixed)
                    {
                        Helper.TryGuessPlane(_first, CursorPositionRelativeToCreatedNode(),
                            CursorNormalRelativeToCreatedNode(), ref _plane);
                        // In TwoEdgesMode, _third follows _second, so the depth starts from zero
                        // until ThirdPointState.
                        _second = _third = ProjectCursorPositionToPlane(_plane);
                        UpdatePositionAndSize();
                    }
                }
                else if (StateMachine.State == ThirdPointState)
                {
                    // The three points define a new base normal. It is used only when it is
                    // defined (not NaN), and it is flipped when it points along the camera's look
                    // direction, so it faces the viewer. The plane distance is then recomputed so
                    // that the plane still passes through _first.
                    Vector3 normal = Plane.NormalFromPoints(_first, _second, CursorPositionRelativeToCreatedNode());
                    if (!normal.IsNaN())
                    {
                        if ((Observable.CurrentRenderWindow.SceneViewer.Camera as ProjectionCameraNode).LookDirection.DotProduct(normal) > 0.0)
                        {
                            normal.Negate();
                        }

                        _plane.Normal = normal;
                        _plane.D = Plane.DistanceFromOrigin(_first, normal);
                    }
                    
                    if (!EditorData.IsPositionFixed)
                    {
                        _third = ProjectCursorPositionToPlane(_plane);
                    }

                    UpdatePositionAndSize();
                }
                else if (StateMachine.State == HeightState)
                {
                    UpdatePositionAndSize();
                }
            }
        }

        /// <summary>
        /// The base class handles the confirmation first. The state checked here is therefore the
        /// state read after base.PointConfirmed returns.
        /// </summary>
        protected override void PointConfirmed(Vector3 point)
        {
            base.PointConfirmed(point);

            if (StateMachine.State == BeginState)
            {
                _first = point;
                _second = _first;
                // The base plane starts through the first point with the surface normal under the
                // cursor, and the node is moved there.
                _plane = new Plane(_first, CursorNormalRelativeToCreatedNode());

                EditedNode.Transformation = MatrixD3.Translation(_first);
                return;
            }

            if (StateMachine.State == SecondPointState)
            {
                _second = _plane.ProjectPointOnPlane(point);
                UpdatePositionAndSize();
                return;
            }

            if (StateMachine.State == HeightState)
            {
                Vector3 pos = point;

                // The distance from the second point to the confirmed point is written into the Y
                // component of _first, and then the size is refreshed.
                _first.X2 = (_second - pos).Norm;
                
                UpdatePositionAndSize();
            }
        }

        /// <summary>
        /// The old state is handled before the new one. On a HeightState to EndState transition,
        /// HalfSize is therefore already converted through the geometry transformation when the
        /// bottom middle is computed.
        /// </summary>
        protected override void OnStateChanged(string oldState, string newState)
        {
            if (oldState == HeightState)
            {
                EditedGeometry.HalfSize = Size3.CreateTransformed(EditedGeometry.HalfSize, EditedGeometry.Transformation);
                Helper.RemoveHeightExtrusionWorkingPlane(this);
            }

            if (newState == HeightState)
            {
                // Corners and the cursor are both brought into the parent space of the node. The
                // corner nearest the cursor then becomes the foot of the height working plane
                // along the base normal.
                Vector3[] cs = EditedGeometry.TransformedCorners.ToArray();
                EditedNode.Transformation?.TransformPoints(cs);

                Vector3 pos = Observable.CursorPositionInWorld;
                EditedNode.Parent?.GlobalTransformation?.Inverse?.TransformPoint(ref pos);

                Vector3 closestPoint = LorsaRa.Math.LinearAlgebra.Helper.ClosestTo(cs, pos);
                Helper.PrepareHeightExtrusionWorkingPlane(this, closestPoint, _plane.Normal);
            }
            else if (newState == ObservableWithStateMachine<Vector3>.EndState)
            {
                // At EndState, the node takes over the geometry transformation, and the geometry
                // transformation is cleared. The node is then moved by the local vector to the
                // bottom face center, (0, -halfHeight, 0), after it has passed through the node
                // and inverse geometry transforms.
                var bottomMiddle = new Vector3(0, -EditedGeometry.HalfSize.Height, 0);
                EditedNode.Transformation?.TransformVector(ref bottomMiddle);

                if (EditedGeometry.InverseTransformation != null)
                {
                    EditedGeometry.InverseTransformation.TransformVector(ref bottomMiddle);
                }

                EditedNode.Transformation = EditedGeometry.Transformation;
                EditedGeometry.Transformation = null;
                EditedNode.Transform(MatrixD3.Translation(bottomMiddle));
            }

            base.OnStateChanged(oldState, newState);
        }

        /// <summary>
        /// The height working plane is removed on unsubscribe as well, so it does not stay behind
        /// when the factory is detached during HeightState.
        /// </summary>
        protected override void DoUnsubscribe(ISceneViewerHost<Vector3> observable)
        {
            Helper.RemoveHeightExtrusionWorkingPlane(this);
            base.DoUnsubscribe(observable);
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            return new[] { FactoryMode.TwoCornersMode, FactoryMode.TwoEdgesMode };
        }

        /// <summary>
        /// The states run in the listed order. TwoEdgesMode inserts ThirdPointState before
        /// HeightState.
        /// </summary>
        protected override string[] CreateStates()
        {
            if (ActiveFactoryMode == FactoryMode.TwoCornersMode)
            {
                return new[] { BeginState, SecondPointState, HeightState, EndState };
            }
            
            return new[] {BeginState, SecondPointState, ThirdPointState, HeightState, EndState };
        }

        /// <summary>
        /// Returns the prompt for the state, or null for states without a prompt, such as EndState.
        /// </summary>
        protected override string GetMessage(string state)
        {
            if (state == BeginState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
            }

            if (state == SecondPointState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmSecondPoint");
            }

            if (state == ThirdPointState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmThirdPoint");
            }

            if (state == HeightState)
            {
                return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmHeight");
            }

            return null;
        }

        /// <summary>
        /// In SecondPointState the step is confirmed only once the width exceeds 1e-12. In
        /// TwoCornersMode the depth must also exceed 1e-12. For example, width 2 with depth 0 in
        /// TwoCornersMode stays in SecondPointState.
        /// </summary>
        protected override bool MoveStateForwardAfterPointConfirmed()
        {
            // There can't be a point height solid.
            if (StateMachine.State == SecondPointState)
            {
                Size3 t = EditedGeometry.HalfSize;
                return t.Width > 1e-12 && (ActiveFactoryMode != FactoryMode.TwoCornersMode || t.Depth > 1e-12);
            }

            return base.MoveStateForwardAfterPointConfirmed();
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector3, double> globalTransformation,
            Cuboid geometry, List<ISceneNode<Vector3>> manipulationNodes)
        {
            // Handle positions, in the same order as CreateManipulationNodes: corners 0 to 3, the
            // midpoints of edges 0-1, 1-2, 2-3 and 3-0, and the top center at index 8.
            Vector3[] ps = new Vector3[9];
            Array.Copy(geometry.TransformedCorners, ps, 4);

            ps[4] = (ps[0] + ps[1]) / 2.0;
            ps[5] = (ps[1] + ps[2]) / 2.0;
            ps[6] = (ps[2] + ps[3]) / 2.0;
            ps[7] = (ps[3] + ps[0]) / 2.0;
            // The top center is the untransformed middle raised by the half height. It is then
            // taken through the geometry transformation, like the corners.
            ps[8] = geometry.NonTransformMiddle + new Vector3(0, geometry.HalfSize.Height, 0);

            geometry.Transformation?.TransformPoint(ref ps[8]);

            // Only when the helper reports success do the handles get movement constraints. These
            // are the local axes taken through the global and geometry transforms: Z for handles 4
            // and 6, X for 5 and 7, and Y for the height handle. These match the axes used in
            // UpdateManipulatedNodeGeometry.
            if (Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, ps))
            {
                MatrixD3 m = globalTransformation.ToMatrixD3();
                m.Append(geometry.Transformation.ToMatrixD3());

                manipulationNodes[4].SetValue(NodesHelper.ManipulationPointMoveConstraintD3Property, m.TransformVector(Vector3.E3));
                manipulationNodes[5].SetValue(NodesHelper.ManipulationPointMoveConstraintD3Property, m.TransformVector(Vector3.E1));
                manipulationNodes[6].SetValue(NodesHelper.ManipulationPointMoveConstraintD3Property, m.TransformVector(Vector3.E3));
                manipulationNodes[7].SetValue(NodesHelper.ManipulationPointMoveConstraintD3Property, m.TransformVector(Vector3.E1));
                manipulationNodes[8].SetValue(NodesHelper.ManipulationPointMoveConstraintD3Property, m.TransformVector(Vector3.E2));
                return true;
            }
            
            return false;
        }

        protected override void OnEditorDataPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnEditorDataPropertyChanged(sender, e);
            
            string p = e.SinglePropertyName();
            // The geometry is rebuilt when a width or depth value that is marked fixed changes, or
            // when the property name equals HeightState while the height is fixed. Other edits
            // only reach the base class.
            if (p == nameof(EditorData.Width) && EditorData.IsWidthFixed ||
                p == nameof(EditorData.Depth) && EditorData.IsDepthFixed ||
                p == HeightState && EditorData.IsHeightFixed)
            {
                UpdatePositionAndSize();
            }
        }

        private void UpdatePositionAndSize()
        {
            // In HeightState, the new height is either the fixed EditorData value or the cursor's
            // distance from the start of the height working-plane line. In the second case the
            // value is written back to EditorData.
            if (StateMachine.State == HeightState)
            {
                double newHeight = 0;

                if (EditorData.IsHeightFixed)
                {
                    newHeight = EditorData.Height;
                }
                else
                {
                    var line = Observable.WorkingPlane.Geometry as Modelling.WorkingPlane.D3.Line;

                    Vector3 start = line.Start;

                    newHeight = (CursorPositionRelativeToCreatedNode() - start).Norm;
                    EditorData.SetHeight(newHeight);
                }
                

                // If there is a change in height transform geometry.
                double height = EditedGeometry.HalfSize.Height * 2.0;
                // The node moves by half the height change while the half height grows by the same
                // amount, so the bottom face stays in place. For example, going from 2 to 3 moves
                // the center up by 0.5.
                if (newHeight != height)
                {
                    var offset = new Vector3(0, (newHeight - height) / 2.0, 0);
                    EditedNode.Transformation?.TransformVector(ref offset);
                    EditedNode.Transform(MatrixD3.Translation(offset));

                    EditedGeometry.HalfSize = new Size3(EditedGeometry.HalfSize.Width,
                        newHeight / 2.0, EditedGeometry.HalfSize.Depth);
                }

                return;
            }

            if (StateMachine.State == SecondPointState)
            {
                if (ActiveFactoryMode == FactoryMode.TwoCornersMode)
                {
                    // TwoCornersMode: the frame is built from the base normal, and its origin is
                    // placed halfway along the corner-to-corner translation, which is the
                    // rectangle center. The height stays zero until HeightState.
                    MatrixD3 transformation = Helper.CreateTransformationFromPlaneNormal(_plane.Normal);
                    Vector2 sizeXY = Helper.GetSizeWidthDepth(EditorData, transformation,
                        _first, _second, out var translation, out _);

                    transformation.Offset = _first + translation / 2.0;

                    // A zero-sized base leaves the previous transformation and size untouched.
                    // EditorData still receives the zero width and depth unless those are fixed.
                    if (!sizeXY.IsZero)
                    {
                        EditedNode.Transformation = transformation;
                        EditedGeometry.HalfSize = new Size3(sizeXY.X1 / 2.0, 0, sizeXY.X2 / 2.0);
                    }

                    if (!EditorData.IsWidthFixed)
                    {
                        EditorData.SetWidth(sizeXY.X1);
                    }

                    if (!EditorData.IsDepthFixed)
                    {
                        EditorData.SetDepth(sizeXY.X2);
                    }
                } 
                else
                {
                    // TwoEdgesMode: the helper may adjust _second and _third by reference and
                    // returns the centered frame. Only the width is reported at this step, because
                    // the depth is set by the third point.
                    Vector2 sizeXY = Helper.GetWidthAndDepthWithOriginInCenter(EditorData, 
                        _plane.Normal, _first, ref _second, ref _third, out var center);
                    
                    if (!sizeXY.IsZero)
                    {
                        EditedNode.Transformation = center;
                        EditedGeometry.HalfSize = new Size3(sizeXY.X1 / 2.0, 0, sizeXY.X2 / 2.0);
                    }

                    if (!EditorData.IsWidthFixed)
                    {
                        EditorData.SetWidth(sizeXY.X1);
                    }
                }
            }
            else if (StateMachine.State == ThirdPointState)
            {
                // In ThirdPointState, the size and frame are applied even when they are zero, and
                // the depth is reported back to EditorData.
                Vector2 sizeXY = Helper.GetWidthAndDepthWithOriginInCenter(EditorData, 
                    _plane.Normal, _first, ref _second, ref _third, out var center);

                EditedGeometry.HalfSize = new Size3(sizeXY.X1 / 2.0, 0, sizeXY.X2 / 2.0);
                EditedNode.Transformation = center;

                if (!EditorData.IsDepthFixed)
                {
                    EditorData.SetDepth(sizeXY.X2);
                }
            }
        }

        /// <summary>
        /// The signed projection of corner1 - corner2 onto axis, halved, becomes the new half size
        /// on the first non-zero component of axis. For example, (0,0,3) - (0,0,-1) on E3 gives 2.
        /// With E3Negated, the result is negative when corner1 lies on the +Z side, so the value
        /// changes sign when a handle is dragged past its anchor.
        /// </summary>
        private static Size3 ProcessMovedEdgeCenter(Vector3 corner1, Vector3 corner2, Vector3 halfSize, Vector3 axis)
        {
            Vector3 dir = corner1 - corner2;

            double newSize = dir.Norm * dir.Normalized.DotProduct(axis) / 2.0;

            for (int i = 0; i < axis.Dimension; ++i)
            {
                if (axis[i] != 0)
                {
                    halfSize[i] = newSize;
                    break;
                }
            }

            return (Size3)halfSize;
        }
    }
}
