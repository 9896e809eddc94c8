/*
 * Supplies the two-dimensional parts of a rotation. GetRotationAngle measures the signed angle
 * from the rotation start point to the cursor, both taken relative to the center of rotation.
 * CreateRotatorTransformation turns a nonzero angle into a rotation about that center. The
 * working-plane and arc hooks do nothing in 2D.
 */
using System;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.WorkingPlane.D2;
using static LorsaRa.Math.LinearAlgebra.Helper;
using Collections = LorsaRa.Common.Collections;
using Common = LorsaRa.Common;
using static LorsaRa.Math.LinearAlgebra.MatrixD2;

namespace LorsaRa.Modelling.Scene.D2
{
    /// <summary>
    /// Provides a default implementation of <see cref="Rotator{TVector}"/> for two
    /// dimensions.
    /// </summary>
    public class Rotator
        : Rotator<Vector2>
    {
        /// <inheritdoc/>
        protected override void ApplyCenterOfRotationToWorkingPlane(Vector2 centerOfRotation)
        { }

        /// <inheritdoc/>
        protected override ITransformation<Vector2, double> CreateRotatorTransformation(
            double angle, Vector2 centerOfRotation)
        {
            // A zero angle produces no transformation at all, rather than an identity rotation.
            if (angle == 0.0)
                return null;

            return Rotation(angle, centerOfRotation);
        }

        /// <inheritdoc/>
        protected override double GetRotationAngle()
        {
            var cursorPosition = Observable.CursorPositionInWorld;

            // If a Snapper observer with a local-space transformation exists, the cursor is mapped
            // through its inverse before being compared with the start point and center. Otherwise
            // the world position is used unchanged.
            Observable?.Observers.OfType<Snapper<Vector2>>().
                FirstOrDefault()?.LocalSpaceTransformation?.Inverse.TransformPoint(ref cursorPosition);

            var rotationStartPointVectorToCenter = RotationStartPoint - CenterOfRotation;
            var cursorPositionVectorToCenter = cursorPosition - CenterOfRotation;
            // A zero vector has no direction, so no angle can be measured and zero is returned.
            if (rotationStartPointVectorToCenter.IsZero ||
                cursorPositionVectorToCenter.IsZero)
                return 0.0;

            var angle =
                rotationStartPointVectorToCenter.Angle(cursorPositionVectorToCenter);

            // The z component of the cross product gives the turning direction. For a start vector
            // (1,0) and a cursor vector (0,-1) it is 1*(-1) - 0*0 = -1, so the angle is negated
            // and a clockwise turn yields a negative angle.
            var z =
                new Vector3(rotationStartPointVectorToCenter, 0.0).CrossProduct(
                    new Vector3(cursorPositionVectorToCenter, 0.0));
            // Collinear vectors give a zero cross product, and the angle is then kept as measured.
            if (z.NormSquared != 0.0 && z.X3 < 0.0)
            {
                angle = -angle;
            }

            return angle;
        }

        /// <inheritdoc/>
        protected override void UpdateArc(double angle)
        { }
    }

}
