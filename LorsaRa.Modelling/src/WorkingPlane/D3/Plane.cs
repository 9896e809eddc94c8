/*
 * Turns a 3D plane into working-plane geometry that snaps the mouse ray's hit either to a square
 * grid of SnapPointsStep or to directions spaced AngleSnappingStep apart around the plane's origin
 * point. GetSnapPoint moves the ray into the plane's local frame, intersects it, lets
 * FillCartesianSnapPoints or FillPolarSnapPoints refill the matching per-instance buffer,
 * transforms that buffer to world in place and picks the point nearest the cursor in the viewport.
 * UsePolarSnapPoints and AngleSnappingStep get property descriptors in the static constructor; all
 * three settings are serialized, hashed and restored by the nested Activator.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using static LorsaRa.Common.Qualities.Units;
using LorsaRa.Common;

namespace LorsaRa.Modelling.WorkingPlane.D3
{
  public class Plane : Math.LinearAlgebra.Geometry.D3.Plane, IWorkingPlaneGeometry<Vector3>
  {
    #region public static properties
    /// <summary>
    /// AvailableProperties lists these two; SnapPointsStep has no descriptor.
    /// </summary>
    public static readonly IProperty UsePolarSnapPointsProperty;
    public static readonly IProperty AngleSnappingStepProperty;
    #endregion

    #region static constructor
    static Plane()
    {
      UsePolarSnapPointsProperty = Common.PropertyDefinitions.Helper.PropertyOf<Plane>("UsePolarSnapPoints", true, false, null);

      Metadata.Name.SetValue(UsePolarSnapPointsProperty.Metadata, new ResourceValue<string>("WorkingPlaneUsePolarSnapPoints"));

      AngleSnappingStepProperty = Common.PropertyDefinitions.Helper.PropertyOf<Plane>("AngleSnappingStep", true, false, null);

      Metadata.Name.SetValue(AngleSnappingStepProperty.Metadata, new ResourceValue<string>("WorkingPlaneAngleSnappingStep"));
      // Tagging the step as radians matches the π/4 default and the Atan2 arithmetic in
      // FillPolarSnapPoints.
      Metadata.Quality[AngleSnappingStepProperty.Metadata] = Common.Qualities.SI.Derived.Radian;
    }
    #endregion

    #region private members
    /// <summary>
    /// False by default, which selects the Cartesian grid.
    /// </summary>
    private bool _usePolarSnapPoints;
    private double _angleSnappingStep;
    private double _snapPointsStep;
    /// <summary>
    /// Indices 0 to 3 are the corners of the grid cell around the hit; 4 to 7 are the hit moved
    /// onto that cell's four edges.
    /// </summary>
    private Vector3[] _cartesianSnapPoints;
    /// <summary>
    /// The two points at the hit's radius on the step directions just below and above its angle.
    /// </summary>
    private Vector3[] _polarSnapPoints;
    #endregion

    #region constructors
    public Plane(Vector3 planeNormal, double planeD) : base( planeNormal, planeD)
    {
      _angleSnappingStep = System.Math.PI / 4.0;
      _snapPointsStep = 0.1;
      _cartesianSnapPoints = new Vector3[8];
      _polarSnapPoints = new Vector3[2];
    }

    /// <summary>
    /// Normal E2 with D of 0 is the default plane y = 0 that the axis swap in FillPolarSnapPoints
    /// refers to.
    /// </summary>
    public Plane() : this( Vector3.E2, 0.0)
    {
    }
    #endregion

    #region public properties
    public bool UsePolarSnapPoints
    {
      get { return _usePolarSnapPoints; }
      set { SetValue( "UsePolarSnapPoints", _usePolarSnapPoints != value, value, ref _usePolarSnapPoints); }
    }
    public double AngleSnappingStep
    {
      get { return _angleSnappingStep; }
      set
      {
        // Zero or negative steps are rejected, because FillPolarSnapPoints divides by this value.
        ValidationHelper.ValidateArgument( value, 0.0, ComparisonOperators.GreaterThan, "AngleSnappingStep");

        SetValue( "AngleSnappingStep", value != _angleSnappingStep, value, ref _angleSnappingStep);
      }
    }

    public double SnapPointsStep
    {
      get { return _snapPointsStep; }
      set
      {
        // Must stay positive, because FillCartesianSnapPoints divides by it.
        ValidationHelper.ValidateArgument( value, 0.0, ComparisonOperators.GreaterThan, "SnapPointsStep");

        SetValue( "SnapPointsStep", value != _snapPointsStep, value, ref _snapPointsStep);
      }
    }

    public override IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        return base.AvailableProperties.Concat(
          new IProperty[]
          {
            UsePolarSnapPointsProperty,
            AngleSnappingStepProperty
          });
      }
    }
    #endregion

    #region public methods
    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);

      data.AddValueType<bool>(this.UsePolarSnapPoints, "UsePolarSnapPoints");
      data.AddValueType<double>((double)this.AngleSnappingStep, "AngleSnappingStep");
      data.AddValueType<double>((double)this.SnapPointsStep, "SnapPointsStep");
    }

    /// <summary>
    /// Returns true only if some buffer point lies within tolerance of the cursor; unlike Line,
    /// there is no free-point fallback, so false leaves snapPoint unchanged.
    /// </summary>
    public bool GetSnapPoint(ISnapParameters<Vector3> snapParameters, ref SnapPoint<Vector3> snapPoint)
    {
      //transform mouse ray to local plane system
      Vector3 rayStart = snapParameters.RayStart;
      Vector3 rayDirection = snapParameters.RayDirection;
      
      if (snapParameters.ToWorldTransformation != null)
      {
        snapParameters.ToWorldTransformation.Inverse.TransformLine(ref rayStart, ref rayDirection);
      }

      Vector3 intersectionPoint = Vector3.Zero;
      // Failing to hit the plane ends the call with false before any buffer is touched.
      if(!IntersectionPoint( this.Normal, this.D, rayStart, rayDirection, LineTypes.Ray, 0, ref intersectionPoint))
        return false;

      Vector3[] snapPoints;
      if (UsePolarSnapPoints)
      {
        FillPolarSnapPoints( intersectionPoint, snapParameters);
        snapPoints = _polarSnapPoints;
      }
      else
      {
        FillCartesianSnapPoints(intersectionPoint);
        snapPoints = _cartesianSnapPoints;
      }

      double toleranceSqr = (snapParameters.Tolerance * snapParameters.Tolerance);
      double minSqrDist = double.MaxValue;
      bool snapped = false;

      // The buffer is transformed to world coordinates in place before distances are measured.
      if(snapParameters.ToWorldTransformation != null)
        snapParameters.ToWorldTransformation.TransformPoints( snapPoints);

      for(int i = 0; i < snapPoints.Length; i++)
      {
        // Once a corner at indices 0 to 3 has snapped, the edge points 4 to 7 are skipped, so a
        // corner wins even over a closer edge point.
        if (snapped && i > 3)
          break;

        Vector3 snapPointWorldPos = snapPoints[i]; 

        Vector2 snapPointPos = snapParameters.WorldToViewport.TransformPoint( snapPointWorldPos).X12;
        // Measured from the actual CursorPosition rather than from the projected hit point as Line
        // does.
        double sqrDist = snapParameters.CursorPosition.DistanceSquared( snapPointPos);

        // Strict less-than here, so a point exactly at the tolerance does not snap.
        if(sqrDist < toleranceSqr && sqrDist < minSqrDist)
        {
          // Cell corners and both polar points are reported as insertion points, edge points as
          // end points.
          snapPoint.Type = i < 4 ? SnapPointType.InsertionPoint : SnapPointType.EndPoint;
          minSqrDist = sqrDist;
          snapPoint.WorldPosition = snapPointWorldPos;
          snapPoint.OnViewportPosition = snapPointPos;
          snapped = true;
        }
      }
      
      return snapped;
    }

    public override void FillGeometryHashCode(GeometryValueHash hash)
    {
      base.FillGeometryHashCode(hash);

      // Each snap setting feeds the hash, so planes differing only in snapping hash differently.
      hash.ValueHashCodes.AddRange(BitConverter.GetBytes(_usePolarSnapPoints));
      hash.ValueHashCodes.AddRange(BitConverter.GetBytes(_angleSnappingStep));
      hash.ValueHashCodes.AddRange(BitConverter.GetBytes(_snapPointsStep));
    }
    #endregion

    #region protected methods
    protected override bool DidMeshChanged(string propertyName)
    {
      // Only a Normal change counts as a mesh change; snap settings do not.
      return propertyName == "Normal";
    }

    protected override object DoClone(object context)
    {
      Plane clone = base.DoClone(context) as Plane;

      // Fresh buffers keep the clone's in-place world transforms from overwriting this instance's
      // points.
      clone._cartesianSnapPoints = new Vector3[8];
      clone._polarSnapPoints = new Vector3[2];

      return clone;
    }
    #endregion

    #region private methods
    /// <summary>
    /// Example with step 0.1: px = 0.37 gives dx = 3.7, lx = 3 and rx = 4, so the cell spans 0.3 to
    /// 0.4 on that axis.
    /// </summary>
    private void FillCartesianSnapPoints(Vector3 point)
    {
      Vector3 x1Axis;
      Vector3 x2Axis;
      GetPlaneVectors( out x1Axis, out x2Axis);

      //Translate p into LCS
      double px = x1Axis.DotProduct(point);
      double py = x2Axis.DotProduct(point);

      double dx = px / SnapPointsStep;
      double dy = py / SnapPointsStep;

      int lx = (int)dx;
      int ly = (int)dy;

      // Stepping away from zero brackets negative coordinates too: px = -0.37 gives lx = -3 and rx
      // = -4, so -0.3 to -0.4; px of exactly 0 gives rx = -1.
      int rx = px > 0 ? lx + 1 : lx - 1;
      int ry = py > 0 ? ly + 1 : ly - 1;

      // All points are offset from the point -D along Normal, which serves as the grid's origin.
      Vector3 o = Normal * (-D);
      _cartesianSnapPoints[ 0] = o + (x1Axis * (lx * SnapPointsStep) + x2Axis * (ly * SnapPointsStep));
      _cartesianSnapPoints[ 1] = o + (x1Axis * (lx * SnapPointsStep) + x2Axis * (ry * SnapPointsStep));
      _cartesianSnapPoints[ 2] = o + (x1Axis * (rx * SnapPointsStep) + x2Axis * (ry * SnapPointsStep));
      _cartesianSnapPoints[ 3] = o + (x1Axis * (rx * SnapPointsStep) + x2Axis * (ly * SnapPointsStep));

      // dx * SnapPointsStep equals px, so these four keep the hit's own coordinate on one axis and
      // sit on the cell's grid lines on the other.
      _cartesianSnapPoints[ 4] = o + (x1Axis * (dx * SnapPointsStep) + x2Axis * (ly * SnapPointsStep));
      _cartesianSnapPoints[ 5] = o + (x1Axis * (dx * SnapPointsStep) + x2Axis * (ry * SnapPointsStep));
      _cartesianSnapPoints[ 6] = o + (x1Axis * (lx * SnapPointsStep) + x2Axis * (dy * SnapPointsStep));
      _cartesianSnapPoints[ 7] = o + (x1Axis * (rx * SnapPointsStep) + x2Axis * (dy * SnapPointsStep));
    }

    private void FillPolarSnapPoints(Vector3 point, ISnapParameters<Vector3> snapParameters)
    {
      Vector3 x1Axis;
      Vector3 x2Axis;
      // Swapped, so that on the default plane y = 0 the first axis is X1 and the second -X3.
      GetPlaneVectors( out x2Axis, out x1Axis);

      double px = x1Axis.DotProduct(point);
      double py = x2Axis.DotProduct(point);

      double planeDistance = System.Math.Sqrt(px * px + py * py);
      // Too close to the origin for a stable angle; the buffer is left as filled by the previous
      // call.
      if(planeDistance <= snapParameters.HitTestTolerance)
        return;

      // Angle is measured in the plane from its first axis towards its second, and then
      // mapped into [0, 2π).
      double angle = System.Math.Atan2(py, px);

      if (angle < 0)
        angle += 2 * System.Math.PI;

      // The angle is never negative here, so truncation is a floor: with a π/4 step, 100° gives
      // 90° and 135°.
      double rightAngle = (int)(angle / AngleSnappingStep) * AngleSnappingStep;
      double leftAngle = rightAngle + AngleSnappingStep;

      // At 350° the pair is 315° and 360°; exactly 2π is not greater than itself, so it stays and
      // points the same way as 0.
      if (leftAngle > 2 * System.Math.PI)
        leftAngle -= 2 * System.Math.PI;

      // The points lie at the cursor's distance from the plane's origin, so only the direction is snapped.
      Vector3 o = Normal * (-D);
      _polarSnapPoints[0] = o + (x1Axis * (planeDistance * System.Math.Cos(rightAngle)) + x2Axis * (planeDistance * System.Math.Sin(rightAngle)));

      _polarSnapPoints[1] = o + (x1Axis * (planeDistance * System.Math.Cos(leftAngle)) + x2Axis * (planeDistance * System.Math.Sin(leftAngle)));
    }
    #endregion

    #region IWorkingPlaneGeometry<V> Members
    Vector3 IWorkingPlaneGeometry<Vector3>.Normal
    {
      // Forwards to the base Normal for callers using the working-plane interface.
      get { return Normal; }
    }

    Vector3 IWorkingPlaneGeometry<Vector3>.ProjectPointOnPlane(Vector3 point)
    {
      // Forwards to the base ProjectPointOnPlane.
      return this.ProjectPointOnPlane( point);
    }

    #endregion

    #region nested classes
    public new class Activator : Math.LinearAlgebra.Geometry.D3.Plane.Activator
    {
      /// <summary>
      /// Returns a default plane; CanFillProperties makes FillProperties supply the snap settings
      /// afterwards.
      /// </summary>
      public override object CreateObject(IDeserializationData data)
      {
        return new Plane();
      }

      public override bool CanFillProperties
      {
        get { return true; }
      }

      /// <summary>
      /// Writes the backing fields directly, not through the setters; a missing UsePolarSnapPoints
      /// reads as false and a missing SnapPointsStep as 0.05, not the constructor's 0.1.
      /// </summary>
      public override void FillProperties(IDeserializationData data, object item)
      {
        (item as Plane)._usePolarSnapPoints = data.GetPropertyValue<bool>( "UsePolarSnapPoints", false);
        (item as Plane)._angleSnappingStep = data.GetPropertyValue<double>( "AngleSnappingStep", 0);
        (item as Plane)._snapPointsStep = data.GetPropertyValue<double>( "SnapPointsStep", 0.05);
      }
    }
    #endregion
  }
}
