/*
 * A 2D working plane that snaps a cursor either to a Cartesian grid or to fixed angle steps around
 * the origin, and meshes that grid as line segments. GetSnapPoint moves the ray start into the
 * plane's local space and fills one of two per-instance candidate arrays (eight grid candidates or
 * two polar ones). It then transforms them to world space and keeps the candidate nearest the
 * cursor in viewport space. Settings go through SetValue, and DidMeshChanged tells the base which
 * of them invalidate the mesh. Clone gives each copy its own candidate arrays.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

namespace LorsaRa.Modelling.WorkingPlane.D2
{
    public class Plane : LorsaRa.Math.LinearAlgebra.Geometry.D2.Plane, IWorkingPlaneGeometry<Vector2>, IHaveAvailableProperties
    {
        public new class Activator : LorsaRa.Math.LinearAlgebra.Geometry.D2.Plane.Activator
        {
            /// <summary>
            /// Returns a plane with the constructor defaults, and the deserialization data is not
            /// read here.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new Plane();
            }
        }

        private bool _alwaysSnapToGrid;

        /// <summary>
        /// Scratch buffer refilled on each Cartesian snap. Slots 0 to 3 hold the grid corners
        /// around the point. Slots 4 to 7 hold points on the nearby grid lines that keep one of the
        /// point's own coordinates.
        /// </summary>
        private Vector2[] _cartesianSnapPoints;

        /// <summary>
        /// Scratch buffer for the two points at the same radius on the angle steps either side of
        /// the cursor.
        /// </summary>
        private Vector2[] _polarSnapPoints;

        private bool _usePolarSnapPoints;

        private Double _angleSnappingStep;

        private Double _snapPointsStep;

        public Plane()
        {
            // The defaults are 45-degree angle steps and a grid spacing of 0.1.
            this._angleSnappingStep = System.Math.PI / 4;
            this._snapPointsStep = 0.1;
            this._cartesianSnapPoints = new Vector2[8];
            this._polarSnapPoints = new Vector2[2];
        }

        public bool UsePolarSnapPoints
        {
            get => this._usePolarSnapPoints;
            set
            {
                this.SetValue(nameof(this.UsePolarSnapPoints), value != this._usePolarSnapPoints, value, ref this._usePolarSnapPoints, false);
            }
        }

        public Double AngleSnappingStep
        {
            get => this._angleSnappingStep;
            set
            {
                // Must be strictly positive, since the polar fill divides by it.
                ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.GreaterThan, nameof(this.AngleSnappingStep));
                this.SetValue(nameof(this.AngleSnappingStep), value != this._angleSnappingStep, value, ref this._angleSnappingStep, false);
            }
        }

        public Double SnapPointsStep
        {
            get => this._snapPointsStep;
            set
            {
                // Must be strictly positive, since both the mesh and the grid fill divide by it.
                ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.GreaterThan, nameof(this.SnapPointsStep));
                this.SetValue(nameof(this.SnapPointsStep), value != this._snapPointsStep, value, ref this._snapPointsStep, false);
            }
        }

        public bool AlwaysSnapToGrid
        {
            get => this._alwaysSnapToGrid;
             set
            {
                this.SetValue(nameof(this.AlwaysSnapToGrid), value != this._alwaysSnapToGrid, value, ref this._alwaysSnapToGrid, true);
            }
        } 

        public override void Mesh(IMesh<Vector2> mesh, ISurfaceMeshParameters<Vector2> parameters)
        {
            // Only curve meshes are filled, and polar mode adds no lines at all.
            if (!(mesh is ICurve<Vector2> _))
            { return; }

            if (!this.UsePolarSnapPoints)
            {
                // The line count is made even so the grid is symmetric. For example, a length of
                // 1.05 with a step of 0.1 gives 10.5, which Convert rounds to 10, so halfSize is
                // 5. The loops then place lines at -0.5 through 0.4, each spanning -0.5 to 0.5.
                Int32 numberOfLines = System.Convert.ToInt32((parameters.InifiniteLenght / this.SnapPointsStep));
                numberOfLines += numberOfLines % 2;

                Int32 halfSize = numberOfLines / 2;

                for (int i = -halfSize; i < halfSize; i++)
                {
                    mesh.Points.Add(new Vector2(i * this.SnapPointsStep, -halfSize * this.SnapPointsStep));
                    mesh.Points.Add(new Vector2(i * this.SnapPointsStep, halfSize * this.SnapPointsStep));
                }

                for (int i = -halfSize; i < halfSize; i++)
                {
                    mesh.Points.Add(new Vector2(-halfSize * this.SnapPointsStep, i * this.SnapPointsStep));
                    mesh.Points.Add(new Vector2(halfSize * this.SnapPointsStep, i * this.SnapPointsStep));
                }

                // Each loop adds two points per line, which makes 4 × numberOfLines points in
                // total. Consecutive pairs become one segment each.
                for (int i = 0; i < (numberOfLines * 4); i += 2)
                {
                    mesh.Add(new Int32[] { i, i + 1 });
                }
            }
        }

        /// <summary>The plane is the whole XY plane, so it has no normal within it.</summary>
        Vector2 IWorkingPlaneGeometry<Vector2>.Normal => Vector2.Zero;

        /// <summary>
        /// The plane covers all of 2D space, so projecting a point onto it leaves the point
        /// unchanged.
        /// </summary>
        public Vector2 ProjectPointOnPlane(Vector2 point)
        {
            return point;
        }

        public override void FillGeometryHashCode(GeometryValueHash hash)
        {
            base.FillGeometryHashCode(hash);

            // The snap settings are appended after the base values, so planes that differ only in
            // these settings hash differently.
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes(this._usePolarSnapPoints));
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes(this._angleSnappingStep));
            hash.ValueHashCodes.AddRange(BitConverter.GetBytes(this._snapPointsStep));
        } 

        public bool GetSnapPoint(ISnapParameters<Vector2> snapParameters, ref SnapPoint<Vector2> snapPoint)
        {
            Vector2 localRayStart = snapParameters.RayStart;
            // The ray start is in world space; snap candidates are computed in the plane's local
            // space and moved to world space below, before they are compared with the cursor.
            snapParameters.ToWorldTransformation?.Inverse.TransformPoint(ref localRayStart);


            Vector2[] snap;

            if (this.UsePolarSnapPoints)
            {
                Plane.FillClosestRotationalSnapPoints(
                    localRayStart,
                    snapParameters,
                    this.AngleSnappingStep,
                    snapPoints: this._polarSnapPoints);

                snap = this._polarSnapPoints;
            }
            else
            {
                Plane.FillClosestSnapPoints(localRayStart, this.SnapPointsStep, this._cartesianSnapPoints);
                snap = this._cartesianSnapPoints;
            }

            // Comparing squared distances avoids taking square roots.
            Double hitTestToleranceSquared = snapParameters.Tolerance * snapParameters.Tolerance;

            Double min = Double.MaxValue;
            // The type is set even when nothing is found, which leaves the caller's snapPoint
            // partly overwritten.
            snapPoint.Type = SnapPointType.Point;

            Boolean found = false;

            // The candidates are transformed in place, which is possible only because the
            // Cartesian fill rewrites them on every call.
            snapParameters.ToWorldTransformation?.TransformPoints(snap);

            for (int i = 0; i < snap.Length; i++)
            {
                // Once a grid corner (slot 0 to 3) has matched, the line points are skipped, so
                // corners take priority. With only two polar points, this check never triggers.
                if (found && i > 3)
                {
                    break;
                }

                Vector2 p = snap[i];

                Vector2 viewportP = snapParameters.WorldToViewport.TransformPoint(p);

                Double distance = snapParameters.CursorPosition.DistanceSquared(viewportP);

                // When AlwaysSnapToGrid is set, the tolerance is ignored and the nearest candidate
                // always wins.
                if (this.AlwaysSnapToGrid || distance <= hitTestToleranceSquared)
                {
                    if (distance < min)
                    {
                        // Corner slots are reported as Point, and on-line slots 4 to 7 are
                        // reported as Anchor.
                        snapPoint.Type = i < 4 ? SnapPointType.Point : SnapPointType.Anchor;
                        snapPoint.WorldPosition = p;
                        snapPoint.OnViewportPosition = viewportP;
                        found = true;

                        min = distance;
                    }
                }
            }

            if (found)
            { return true; }

            return false;
        }


        private static void FillClosestSnapPoints(Vector2 point, Double snapPointsStep, Vector2[] snapPoints)
        {
            // For example, with point (0.23, -0.17) and step 0.1, x1 is 2.3 and x2 is -1.7. The
            // casts truncate toward zero, giving 2 and -1. The additional indices step away from
            // zero, giving 3 and -2, so the four corners bracket the point on both axes. Slots 4
            // and 5 become (0.23, -0.1) and (0.23, -0.2), and slots 6 and 7 become (0.2, -0.17)
            // and (0.3, -0.17). An exact zero steps to -1.
            Double x1 = point.X1 / snapPointsStep;
            Double x2 = point.X2 / snapPointsStep;

            Int32 integerX1 = (int)x1;
            Int32 integerX2 = (int)x2;

            Int32 additionalX1 = x1 > 0.0 ? integerX1 + 1 : integerX1 - 1;
            Int32 additionalX2 = x2 > 0.0 ? integerX2 + 1 : integerX2 - 1;

            snapPoints[0] = new Vector2(integerX1 * snapPointsStep, integerX2 * snapPointsStep);
            snapPoints[1] = new Vector2(integerX1 * snapPointsStep, additionalX2 * snapPointsStep);
            snapPoints[2] = new Vector2(additionalX1 * snapPointsStep, additionalX2 * snapPointsStep);
            snapPoints[3] = new Vector2(additionalX1 * snapPointsStep, integerX2 * snapPointsStep);

            snapPoints[4] = new Vector2(x1 * snapPointsStep, integerX2 * snapPointsStep);
            snapPoints[5] = new Vector2(x1 * snapPointsStep, additionalX2 * snapPointsStep);

            snapPoints[6] = new Vector2(integerX1 * snapPointsStep, x2 * snapPointsStep);
            snapPoints[7] = new Vector2(additionalX1 * snapPointsStep, x2 * snapPointsStep);
        }

        private static void FillClosestRotationalSnapPoints(
            Vector2 point,
            ISnapParameters<Vector2> snapParameters,
            Double angleSnappingStep,
            Vector2[] snapPoints)
        {
            Double pointNorm = point.Norm;

            // Near the origin the angle is unstable, so the method returns and the array keeps its
            // earlier contents.
            if (pointNorm <= snapParameters.HitTestTolerance)
            { return; }

            // AngleNormalized gives 0 to pi either side of the X axis; the angle is taken clockwise
            // from it, so a point above the axis lies at 2 pi less that angle.
            Double angle = point.Normalized.AngleNormalized(Vector2.E1);
            if (point.X2 > 0.0)
            { angle = 2.0 * System.Math.PI - angle; }

            // The angle rounds down to a multiple of the step, and angle2 is the next multiple.
            // For example, an angle of 1.0 with a step of pi/4 gives 0.785 and 1.571.
            Double angle1 = (Int32)(angle / angleSnappingStep) * angleSnappingStep;
            Double angle2 = angle1 + angleSnappingStep;
            // Wraps angle2 back into the 0 to 2 pi range when it passes a full turn.
            if (angle2 > 2.0 * System.Math.PI)
            { angle2 -= 2.0 * System.Math.PI; }

            // The Y component is negated, which matches the clockwise angle taken above.
            snapPoints[0] = new Vector2(
                pointNorm * System.Math.Cos(angle1),
                -pointNorm * System.Math.Sin(angle1));

            snapPoints[1] = new Vector2(
                pointNorm * System.Math.Cos(angle2),
                -pointNorm * System.Math.Sin(angle2));
        }

        protected override Boolean DidMeshChanged(String propertyName)
        {
            // Only these settings change the grid lines. AlwaysSnapToGrid affects snapping only,
            // so it does not trigger a remesh.
            return propertyName == nameof(SnapPointsStep)                      ||
                   propertyName == nameof(UsePolarSnapPoints)                  ||
                   propertyName == nameof(AngleSnappingStep);
        }

        protected override Object DoClone(Object context)
        {
            var other = base.DoClone(context) as Plane;

            // The copy gets its own scratch arrays, so snapping on one plane never overwrites the
            // other's candidates.
            other._cartesianSnapPoints = new Vector2[8];
            other._polarSnapPoints = new Vector2[2];

            return other;
        }
    } 
}
