/*
 * Builds an ellipse or circle scene node interactively in three steps, BeginState,
 * SecondPointState and EndState, with three factory modes: centre and corner for a circle, and two
 * corners for either an ellipse or a circle. Cursor moves and confirmed points fill _first and
 * _second. UpdatePositionAndSize turns those two points into a translation on the edited node and
 * a half size on the edited geometry. It also mirrors radius, width and height into the editor
 * data unless they are fixed. After creation, four manipulation nodes sit at the ends of the two
 * axes, and dragging one changes only the half width or the half height.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.StateMachine;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene.D2.Factories
{
    public class EllipseNodeFactory : GeometryNodeFactory<Ellipse>
    {
        public override string Name => ResourceValue<string>.GetValue("Ellipse");

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // Mode index 0 is the centre-and-corner circle mode, so its second step offers a
                // radius instead of a width and a height.
                if (ActiveFactoryMode == FactoryModes[0])
                {
                    if (StateMachine.State == BeginState)
                    {
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
                    }
                    else if (StateMachine.State == SecondPointState)
                    {
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.RadiusProperty, null);
                        yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
                    }
                }
                else if (StateMachine.State == BeginState)
                {
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
                }
                else if (StateMachine.State == SecondPointState)
                {
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.WidthProperty, null);
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.HeightProperty, null);
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
                }
            }
        }

        public override string Id => "Ellipse";

        /// <summary>
        /// Picked points in the created node's frame: _first is the anchor (the centre or the first
        /// corner), and _second follows the cursor during the second step.
        /// </summary>
        Vector2 _first;
        Vector2 _second;

        public override ITransformation<Vector2, double> UpdateManipulatedNodeGeometry(ITransformation<Vector2, double> inverseGlobalTransformation, ITransformation<Vector2, double> transformation, Ellipse geometry, List<ISceneNode<Vector2>> manipulationNodes, int changedNodeIndex)
        {
            var updatedPosition = Vector2.Zero;
            // The handle's position is found by transforming the origin with its global
            // transformation. It is then taken back through the inverse global transformation and
            // the ellipse's own transformation into the ellipse's local, centred frame.
            manipulationNodes[changedNodeIndex].GlobalTransformation.TransformPoint(ref updatedPosition);
            if (inverseGlobalTransformation != null)
            {
                inverseGlobalTransformation.TransformPoint(ref updatedPosition);
            }
            if (geometry.Transformation != null)
            {
                geometry.Transformation.Inverse.TransformPoint(ref updatedPosition);
            }

            // Handles 0 and 2 sit on the vertical axis (see UpdateManipulationNodes), so only
            // their Y sets the half height, and handles 1 and 3 set the half width from X. The
            // other coordinate is ignored and the sign is dropped: dragging handle 1 to local (-3,
            // 0.5) gives a half width of 3.
            if (changedNodeIndex == 0 || changedNodeIndex == 2)
            {
                var size = geometry.HalfSize;
                size.Height = System.Math.Abs(updatedPosition.X2);
                geometry.HalfSize = size;
            }
            else
            {
                var size = geometry.HalfSize;
                size.Width = System.Math.Abs(updatedPosition.X1);
                geometry.HalfSize = size;
            }

            // The geometry is changed in place, and no new transformation is returned.
            return null;
        }

        protected override void CreateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Ellipse geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            if (ManipulationNodeTemplate == null)
            {
                return;
            }

            // Four handles, in the order of the positions built in UpdateManipulationNodes;
            // without a template none are made.
            for (int i = 0; i < 4; i++)
            {
                manipulationNodes.Add(ManipulationNodeTemplate.CloneOrDefault());
            }
        }

        protected override string[] CreateStates()
        {
            return new[]
            {
                BeginState,
                SecondPointState,
                EndState
            };
        }
        protected override Ellipse CreateGeometry()
        {
            return new Ellipse();
        }

        protected override void PointMoved()
        {
            if (StateMachine.State == BeginState)
            {
                // While the position is fixed by typed input, the cursor is ignored in this step
                // and in the next.
                if (!EditorData.IsPositionFixed)
                {
                    Vector2 point = CursorPositionRelativeToCreatedNode();
                    // Both points start at the cursor, so the preview begins with zero size.
                    _first = _second = point;
                    EditorData.SetPosition(point);
                    return;
                }
            }
            else if (StateMachine.State == SecondPointState)
            {
                if (!EditorData.IsPositionFixed)
                {
                    Vector2 point = CursorPositionRelativeToCreatedNode();
                    _second = point;
                    UpdatePositionAndSize();
                    EditorData.SetPosition(point);
                }
                return;
            }
        }

        protected override void PointConfirmed(Vector2 point)
        {
            base.PointConfirmed(point);
            if (StateMachine.State == BeginState)
            {
                // Both points are set here, so a position typed in and skipped by PointMoved is
                // still used.
                _first = _second = point;
                return;
            }
            if (StateMachine.State == SecondPointState)
            {
                // The confirmed point replaces the cursor point even when the position was fixed,
                // and the size is recomputed from it.
                _second = point;
                UpdatePositionAndSize();
                return;
            }
        }

        protected override FactoryMode[] CreateFactoryModes()
        {
            // Order matters: AvailableProperties and GetMessage treat index 0 as the
            // centre-and-corner mode, while UpdatePositionAndSize matches modes by their Id
            // strings.
            return new[]
            {
                new FactoryMode("CircleCenterAndCorner", ResourceValue<string>.GetValue("Ellipse_Circle"), ResourceValue<string>.GetValue("FactoryCenterAndCorner")),
                new FactoryMode("EllipseTwoCorners", ResourceValue<string>.GetValue("Ellipse"), ResourceValue<string>.GetValue("FactoryTwoCorners")),
                new FactoryMode("CircleTwoCorners", ResourceValue<string>.GetValue("Ellipse_Circle"), ResourceValue<string>.GetValue("FactoryTwoCorners")),
            };
        }

        protected override string GetMessage(string state)
        {
            if (ActiveFactoryMode == FactoryModes[0])
            {
                if (state == BeginState)
                {
                    return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmCenter");
                }
                if (state == SecondPointState)
                {
                    return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmPoint");
                }
            }
            else
            {
                if (state == BeginState)
                {
                    return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmFirstPoint");
                }
                if (state == SecondPointState)
                {
                    return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmSecondPoint");
                }
            }

            // Any other state, such as EndState, has no prompt.
            return null;
        }

        protected override bool MoveStateForwardAfterPointConfirmed()
        {
            if (StateMachine.State == SecondPointState)
            {
                // The second point is only accepted when both half sizes exceed 1E-12, so a
                // confirmation that gives a flat or empty ellipse keeps the factory in the second
                // step.
                var size = EditedGeometry.HalfSize;
                return size.Width > 1E-12 && size.Height > 1E-12;
            }
            return base.MoveStateForwardAfterPointConfirmed();
        }

        protected override bool UpdateManipulationNodes(ITransformation<Vector2, double> globalTransformation, Ellipse geometry, List<ISceneNode<Vector2>> manipulationNodes)
        {
            var size = geometry.HalfSize;

            // Axis ends in the ellipse's local frame, in the order top, right, bottom, left, and
            // index i here is handle i. A half size of 4 by 2 gives (0, 2), (4, 0), (0, -2), (-4,
            // 0).
            Vector2[] positions =
            {
                new Vector2(0, size.Height),
                new Vector2(size.Width, 0),
                new Vector2(0, -size.Height),
                new Vector2(-size.Width, 0)
            };

            // The geometry's own transformation is applied first, and then the helper places the
            // handles with the global transformation.
            geometry.Transformation?.TransformPoints(positions);
            return Helper.UpdateManipulationNodes(globalTransformation, manipulationNodes, positions);
        }

        void UpdatePositionAndSize()
        {
            // The centre defaults to _first, which is correct for centre-and-corner, where _first
            // is the centre.
            var position = _first;
            Vector2 originalSize, offset;
            bool absolute;
            if (ActiveFactoryMode.Id == "CircleCenterAndCorner")
            {
                // The half size is doubled so that originalSize holds the full width and height,
                // like the Helper.GetSize result in the other branch.
                originalSize = Helper.GetEllipseHalfSize(EditorData, _first, _second) * 2;
            }
            else
            {
               originalSize = Helper.GetSize(EditorData, _first, _second,out offset,out absolute);
                if (ActiveFactoryMode.Id.EndsWith("TwoCorners"))
                {
                    // In the two-corner modes, the centre is moved from _first by half the offset
                    // from Helper.GetSize, so an offset of (4, 2) puts it at _first + (2, 1).
                    position = _first + (offset / 2);
                }
                else if (!absolute)
                {
                    originalSize *= 2;
                }
            }

            if (ActiveFactoryMode.Id.StartsWith("Circle"))
            {
                // Circle modes build both sides from AbsMaxComponent, so the width and the height
                // match.
                originalSize = new Vector2(originalSize.AbsMaxComponent);
            }

            // A zero size leaves the node's translation and the geometry's half size as they were,
            // but the editor data below is still updated.
            if (!originalSize.IsZero)
            {
                EditedNode.Transformation = MatrixD2.Translation(position);
                // originalSize is a full size, so halving it gives the half size: a 6 by 4 size
                // gives a half size of 3 by 2.
                EditedGeometry.HalfSize = new Size2(originalSize.X1 / 2, originalSize.X2 / 2);
            }

            if (!EditorData.IsRadiusFixed)
            {
                // The radius is half the width, and values fixed by the user are not overwritten.
                EditorData.SetRadius(originalSize.X1 / 2);
            }

            if (!EditorData.IsWidthFixed)
            {
                EditorData.SetWidth(originalSize.X1);
            }

            if (!EditorData.IsHeightFixed)
            {
                EditorData.SetHeight(originalSize.X2);
            }
        }
    }
}
