/*
 * Interactive rotation tool for the selected scene nodes, which runs Begin, Rotation and End
 * states with auto-reset on. In Begin the cursor sets the rotation center; mouse-up confirms it
 * and converts it through the snapper's inverse local-space transformation. Polar snap points are
 * then forced on for either Plane type, with the old setting pushed to ModellingHelper and
 * restored on disable. In Rotation, a left-button drag rotates the nodes live by undoing the
 * previous step and applying the new angle. Derived classes supply angle measurement, the
 * transformation, arc display and the center's effect on the working plane.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.WorkingPlane;
using LorsaRa.Modelling.WorkingPlane.D2;
using LorsaRa.Modelling.WorkingPlane.D3;
using System;
using System.Collections.Generic;
using System.Linq;
using Plane = LorsaRa.Modelling.WorkingPlane.D3.Plane;

namespace LorsaRa.Modelling.Scene
{
    public abstract class Rotator<V> : ObservableWithStateMachine<V> where V : struct, IVector<V, double>
    {
        #region fields

        /// <summary>
        /// Middle state between BeginState and EndState; see CreateStates.
        /// </summary>
        public const string RotationState = "Rotation";

        /// <summary>
        /// Inverse of the rotation applied by the last drag step, so that the next step can undo it
        /// first; cleared at each press and release in Rotation.
        /// </summary>
        private ITransformation<V, double> _rotationInverse;
        private V _centerOfRotation;
        /// <summary>
        /// Cursor world position passed through the inverse of the snapper's local-space
        /// transformation, captured at press and release in the Rotation state.
        /// </summary>
        private V _rotationStartPoint;

        #endregion // fields

        /// <summary>
        /// With AutoReset on, the machine starts over at Begin after End, ready for another
        /// rotation.
        /// </summary>
        public Rotator()
            : base(true)
        {
        }

        public V CenterOfRotation
        {
            get { return _centerOfRotation; }
            private set { _centerOfRotation = value; }
        }

        public override string Name
        {
            get
            {
                return ResourceValue<string>.GetValue("Rotator");
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                if (StateMachine.State == BeginState)
                {
                    yield return EditorDataProperty.SubProperty(EditorData<V>.PositionProperty);
                }
                else if (StateMachine.State == RotationState)
                {
                    yield return EditorDataProperty.SubProperty(EditorData<V>.AngleProperty);
                }
            }
        }

        public SurfaceMaterial<V> EllipseMaterial { get; set; }

        public SurfaceMaterial<V> ArcMaterial { get; set; }
        public PointMaterial<V> TickMaterial { get; set; }
        public TextMaterial<V> TickTextMaterial { get; set; }
        public Func<double, string> AngleFormatter { get; set; }

        public override void OnFinish()
        {
            // Applies EditorData.Angle about the center on top of the nodes' current pose, with no
            // earlier drag step undone, then disables through the base and calls
            // RegenerateBVHIfSuppressed.
            ITransformation<V, double> rotation = CreateRotatorTransformation(EditorData.Angle, CenterOfRotation);

            ApplyRotation(rotation, null);

            base.OnFinish();

            Observable.SceneManager.RegenerateBVHIfSuppressed();
        }

        public override void OnEnter()
        {
            ITransformation<V, double> rotation = CreateRotatorTransformation(EditorData.Angle, CenterOfRotation);
            ApplyRotation(rotation, null);

            base.OnEnter();

            Observable.SceneManager.RegenerateBVHIfSuppressed();
        }

        public static void EnsureArcAnglesCCW(ref double startAngle, ref double endAngle)
        {
            // Example: start 5 and end 1 give end 1 + 2π ≈ 7.28, so the sweep from start to end is
            // positive.
            if (endAngle < startAngle)
            {
                endAngle += 2 * System.Math.PI;
            }
        }

        public static void EnsureArcAnglesCW(ref double startAngle, ref double endAngle)
        {
            // Example: start 1 and end 5 set start to 1 + 2π ≈ 7.28, and the swap then leaves
            // start 5 and end ≈ 7.28. When end is not above start, nothing changes.
            if (endAngle > startAngle)
            {
                startAngle += 2 * System.Math.PI;

                LorsaRa.Common.Helper.Swap<double>(ref startAngle, ref endAngle);
            }
        }

        #region Internal properties

        protected V RotationStartPoint
        {
            get { return _rotationStartPoint; }
        }

        #endregion // Internal properties

        protected override string[] CreateStates()
        {
            return new string[] { BeginState, RotationState, EndState };
        }

        protected override void OnIsEnabledChanged()
        {
            base.OnIsEnabledChanged();

            if (IsEnabled == false)
            {
                _rotationInverse = null;
                _rotationStartPoint = default(V);
                Message = null;

                // Puts back the polar-snap setting pushed when the center was confirmed; the key
                // check keeps PopValue from throwing when no center was ever set.
                if (ContainsPushedValue("Rotator.Plane.UsePolarSnapPoints"))
                {
                    IWorkingPlaneGeometry<V> geometry = Observable.WorkingPlane.Geometry;
                    if (geometry is Plane)
                    {
                        (geometry as Plane).UsePolarSnapPoints = PopValue<bool>("Rotator.Plane.UsePolarSnapPoints");
                    }
                    else if (geometry is LorsaRa.Modelling.WorkingPlane.D2.Plane)
                    {
                        (geometry as LorsaRa.Modelling.WorkingPlane.D2.Plane).UsePolarSnapPoints = PopValue<bool>("Rotator.Plane.UsePolarSnapPoints");
                    }
                }
            }
            else
            {
                Message = ResourceValue<string>.GetValue("Rotator_SetRotationCenter");
            }
        }

        protected virtual void ApplyRotation(ITransformation<V, double> rotation, ITransformation<V, double> previousInverseRotation)
        {
            // With previousInverseRotation, each node first undoes the last step and then takes
            // the new total rotation, so a drag from 10° to 25° leaves the nodes at 25°, not 35°.
            // Nodes with a Transformation get it extended by Append; the others are transformed in
            // place.
            List<ISceneNode<V>> nodes = new List<ISceneNode<V>>(Observable.SceneManager.SelectedNodes.Count);

            // The selection passes through Helper.NodesToTranslate into nodes, and only the nodes
            // it yields are rotated.
            Helper.NodesToTranslate(Observable.SceneManager.SelectedNodes, nodes);

            foreach (ISceneNode<V> node in nodes)
            {
                if (node.Transformation != null)
                {
                    ITransformation<V, double> rot = node.Transformation;

                    if (previousInverseRotation != null)
                    {
                        rot = rot.Append(previousInverseRotation);
                    }
                    rot = rot.Append(rotation);
                    node.Transformation = rot;
                }
                else
                {
                    if (previousInverseRotation != null)
                    {
                        node.Transform(previousInverseRotation);
                    }
                    node.Transform(rotation);
                }
            }

        }

        protected override void PointMoved()
        {
            if (StateMachine.State == BeginState)
            {
                EditorData.SetPosition(Observable.CursorPositionInWorld);
            }
            else if (IsLeftMouseButtonDown)
            {
                // Rotation needs the button held; hovering in the Rotation state changes nothing.
                double angle = GetRotationAngle();

                double oldAngle = EditorData.Angle;

                EditorData.Angle = angle;

                ITransformation<V, double> rotation = CreateRotatorTransformation(angle, CenterOfRotation);
                if (rotation != null)
                {
                    ApplyRotation(rotation, _rotationInverse);
                    _rotationInverse = rotation.Inverse;

                    // FirstAppliedAngle is reset at each press and release, then taken from the
                    // first step while it is still 0, or again when a small angle (under π/4)
                    // changes sign: oldAngle 0.1 followed by −0.05 stores −0.05. Math.Sign(0) is
                    // 0, so moving to or from exactly zero also counts as a sign change.
                    if (FirstAppliedAngle == 0 ||
                        ((System.Math.Abs(oldAngle) < (System.Math.PI / 4)) && (System.Math.Sign(oldAngle) != System.Math.Sign(angle))))
                    {
                        FirstAppliedAngle = angle;
                    }
                }

                // The arc is updated even when CreateRotatorTransformation returned null.
                UpdateArc(angle);
            }
        }

        protected abstract void UpdateArc(double angle);

        protected override void PointConfirmed(V point)
        {
            base.PointConfirmed(point);

            if (StateMachine.State == BeginState)
            {
                ITransformation<V, double> transformation = Observable?.Observers.OfType<Snapper<V>>().FirstOrDefault()?.LocalSpaceTransformation;

                V pt = point;

                // The point is in the local snapper space. Apply snapper inverse
                // transformation so that this is also the final space of the rotation
                // center.
                ApplyCenterOfRotationToWorkingPlane(pt);

                // The working-plane call above receives the point before this conversion, while
                // CenterOfRotation stores the converted one.
                if (transformation != null)
                {
                    transformation.Inverse.TransformPoint(ref pt);
                }

                CenterOfRotation = pt;

                // The current polar-snap setting is pushed before being forced on, so
                // OnIsEnabledChanged can restore it when the tool is disabled.
                IWorkingPlaneGeometry<V> geometry = Observable.WorkingPlane.Geometry;
                if (geometry is Plane)
                {
                    Plane plane = geometry as Plane;
                    PushValue<bool>("Rotator.Plane.UsePolarSnapPoints", plane.UsePolarSnapPoints);
                    plane.UsePolarSnapPoints = true;
                }
                else if (geometry is LorsaRa.Modelling.WorkingPlane.D2.Plane)
                {
                    LorsaRa.Modelling.WorkingPlane.D2.Plane plane = geometry as LorsaRa.Modelling.WorkingPlane.D2.Plane;
                    PushValue<bool>("Rotator.Plane.UsePolarSnapPoints", plane.UsePolarSnapPoints);
                    plane.UsePolarSnapPoints = true;
                }
            }
        }

        protected override void OnSceneEditorLeftMouseDown()
        {
            base.OnSceneEditorLeftMouseDown();

            FirstAppliedAngle = 0;

            ITransformation<V, double> snapperTransformation = Observable?.Observers.OfType<Snapper<V>>().FirstOrDefault()?.LocalSpaceTransformation;

            // After a press in Rotation, the drag starts from the nodes' current pose, because
            // clearing the inverse stops the first step from undoing anything.
            if (StateMachine.State == RotationState)
            {
                _rotationStartPoint = Observable.CursorPositionInWorld;

                if (snapperTransformation != null)
                {
                    snapperTransformation.Inverse.TransformPoint(ref _rotationStartPoint);
                }

                _rotationInverse = null;
            }
        }

        protected override void OnSceneEditorLeftMouseUp()
        {
            // The base may have just advanced Begin to Rotation after confirming the center, in
            // which case the start point below is taken at the center's release position.
            base.OnSceneEditorLeftMouseUp();

            ITransformation<V, double> snapperTransformation = Observable?.Observers.OfType<Snapper<V>>().FirstOrDefault()?.LocalSpaceTransformation;

            if (StateMachine.State == RotationState)
            {
                _rotationStartPoint = Observable.CursorPositionInWorld;

                if (snapperTransformation != null)
                {
                    snapperTransformation.Inverse.TransformPoint(ref _rotationStartPoint);
                }

                _rotationInverse = null;
            }
            FirstAppliedAngle = 0;
        }

        protected override string GetMessage(string state)
        {
            if (state == BeginState)
            {
                return ResourceValue<string>.GetValue("Rotator_SetRotationCenter");
            }
            return ResourceValue<string>.GetValue("Rotator_DoRotate");
        }

        protected abstract ITransformation<V, double> CreateRotatorTransformation(double angle, V centerOfRotation);

        protected abstract double GetRotationAngle();

        protected override bool MoveStateForwardAfterPointConfirmed()
        {
            // In Rotation, a release or Enter does not advance; the rotation ends through OnFinish
            // or by disabling the tool.
            if (StateMachine.State == RotationState)
            {
                return false;
            }
            return base.MoveStateForwardAfterPointConfirmed();
        }

        protected abstract void ApplyCenterOfRotationToWorkingPlane(V centerOfRotation);

        protected double FirstAppliedAngle { get; set; }
    }
}
