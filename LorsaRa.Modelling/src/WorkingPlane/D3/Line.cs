/*
 * Makes a 3D line or ray usable as working-plane geometry that snaps along its own length to
 * multiples of SnapPointsStep measured from Start. GetSnapPoint moves the mouse ray into the
 * line's local frame, intersects it with the line, lets ClosestSnapPoints refill a two-element
 * per-instance buffer, and compares both buffer points with the hit point in viewport space. The
 * buffer is refilled on each call, and clones get a fresh one. SnapPointsStep is hashed and
 * serialized after the base data, and the nested Activator reads it back under the same name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Common;

namespace LorsaRa.Modelling.WorkingPlane.D3
{
  public class Line : LorsaRa.Math.LinearAlgebra.Geometry.D3.Line, IWorkingPlaneGeometry<Vector3>
  {
    #region private members
    /// <summary>
    /// Spacing of snap points along the line, default 0.1; the setter keeps it above zero.
    /// </summary>
    private double _snapPointsStep;
    /// <summary>
    /// Scratch buffer for the two step points around the last intersection, in local coordinates.
    /// </summary>
    private Vector3[] _snapPoints;
    #endregion

    #region constructors
    public Line() : base( Vector3.Zero, Vector3.E2, true, LineTypes.Ray)
    {
      _snapPointsStep = 0.1;
      _snapPoints = new Vector3[2];
    }

    /// <summary>
    /// The normal argument becomes the base line's direction, so Normal and Direction are one
    /// value.
    /// </summary>
    public Line(Vector3 start, Vector3 normal, LineTypes lineType = LineTypes.Ray) : base( start, normal, true, lineType)
    {
      _snapPointsStep = 0.1;
      _snapPoints = new Vector3[2];
    }
    #endregion

    #region public properties
    public Vector3 Normal
    {
      get { return this.Direction; }
      // Normalizes its own copy of the value before storing, so Direction set here is unit length
      // and the dot product in ClosestSnapPoints yields a true distance along the line.
      set
      {
        value.Normalize();

        SetValue( "Normal", value, this.Direction, (v) => { this.Direction = v; });
      }
    }

    public double SnapPointsStep
    {
      get { return _snapPointsStep; }
      set
      {
        // Zero or negative steps are rejected, because ClosestSnapPoints divides by this value.
        ValidationHelper.ValidateArgument( value, 0.0, ComparisonOperators.GreaterThan, "SnapPointsStep");

        SetValue( "SnapPointsStep", value != _snapPointsStep, value, ref _snapPointsStep);
      }
    }
    #endregion

    #region public methods
    /// <summary>
    /// A null transformation leaves start and direction in the line's own coordinates.
    /// </summary>
    public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3, double> transformation)
    {
      Vector3 start = this.Start;
      Vector3 direction = this.Direction;
      
      if((transformation != null))
      {
        transformation.TransformLine( ref start, ref direction);
      }

      return new LineIntersectable( start, direction, this.Type);
    }

    /// <summary>
    /// For a line, projecting onto the working geometry means taking the closest point on the line.
    /// </summary>
    public Vector3 ProjectPointOnPlane(Vector3 point)
    {
      return ClosestPointTo( point);
    }

    /// <summary>
    /// Returns false only when no intersection with the mouse ray is found, leaving snapPoint
    /// unchanged; otherwise true, with either the nearest step point in tolerance as an EndPoint or
    /// the raw hit as a Point.
    /// </summary>
    public bool GetSnapPoint(ISnapParameters<Vector3> snapParameters, ref SnapPoint<Vector3> snapPoint)
    {
      //transform mouse ray to local plane system
      Vector3 rayStart = snapParameters.RayStart;
      Vector3 rayDirection = snapParameters.RayDirection;

      if (snapParameters.ToWorldTransformation != null)
      {
        // The inverse of the to-world transformation brings the mouse ray into the line's local
        // frame.
        snapParameters.ToWorldTransformation.Inverse.TransformLine(ref rayStart, ref rayDirection);
      }

      Vector3 intersectionPoint = Vector3.Zero;
      if (!LinesIntersectionPoint( Start, Direction, Type, rayStart, rayDirection, LineTypes.Ray, double.MaxValue, ref intersectionPoint))
        return false;                 

      // Must run before intersectionPoint is moved to world space, because the buffer is built
      // from local Start and Normal.
      ClosestSnapPoints( intersectionPoint);
      
      if (snapParameters.ToWorldTransformation != null)
      {
        snapParameters.ToWorldTransformation.TransformPoint(ref intersectionPoint);
      }

      // The hit point's viewport position is what the step points are measured against, and the
      // fallback result if none snaps.
      Vector2 cursorPos = snapParameters.WorldToViewport.TransformPoint(intersectionPoint).X12;    
      double minSqrDist = double.MaxValue;
      bool snapped = false;
      // Squared distances avoid square roots; a tolerance of 5 becomes 25.
      double toleranceSqr = (snapParameters.Tolerance * snapParameters.Tolerance);

      for (int i = 0; i < _snapPoints.Length; i++)
      {
        Vector3 snapPointWorldPos = _snapPoints[i];
        if (snapParameters.ToWorldTransformation != null)
        {
          snapParameters.ToWorldTransformation.TransformPoint(ref snapPointWorldPos);
        }

        Vector2 snapPointPos = snapParameters.WorldToViewport.TransformPoint(snapPointWorldPos).X12;
        double sqrDist = snapPointPos.DistanceSquared(cursorPos);

        // Strict less-than keeps the first point on a tie, while a point exactly at the tolerance
        // still snaps.
        if (sqrDist < minSqrDist && sqrDist <= toleranceSqr)
        {
          snapped = true;

          snapPoint.OnViewportPosition = snapPointPos;
          snapPoint.WorldPosition = snapPointWorldPos;
          snapPoint.Type = SnapPointType.EndPoint;
          minSqrDist = sqrDist;
        }
      }

      if (!snapped)
      {
        // No step point close enough, so the free intersection point is reported.
        snapPoint.WorldPosition = intersectionPoint;
        snapPoint.OnViewportPosition = cursorPos;
        snapPoint.Type = SnapPointType.Point;
      }
           
      return true;
    }

    public override void FillGeometryHashCode(GeometryValueHash hash)
    {
      base.FillGeometryHashCode(hash);

      // Adding the step makes lines that differ only in spacing hash differently.
      hash.ValueHashCodes.AddRange(BitConverter.GetBytes( _snapPointsStep));
    }

    public override void Serialize(ISerializationData data)
    {
      base.Serialize( data);

      data.AddValueType<double>( (double)this.SnapPointsStep, "SnapPointsStep");
    }
    #endregion

    #region protected methods
    protected override bool DidMeshChanged(string propertyName)
    {
      // Only Start and Normal changes count as mesh changes; a new SnapPointsStep does not.
      return propertyName == "Start" || propertyName == "Normal";
    }

    protected override object DoClone(object context)
    {
      Line clone = base.DoClone(context) as Line;
      // A fresh buffer means snapping on the clone never overwrites this instance's points.
      clone._snapPoints = new Vector3[2];

      return clone;
    }
    #endregion

    #region private methods
    /// <summary>
    /// Example: Start at the origin, unit Normal, step 0.1 and a point 0.37 along the line give t =
    /// 3, so the buffer holds the points at 0.3 and 0.4.
    /// </summary>
    private void ClosestSnapPoints(Vector3 point)
    {
      // The cast truncates toward zero.
      int t = (int)(Normal.DotProduct(point - Start) / SnapPointsStep);

      _snapPoints[0] = Start + Normal * (t * SnapPointsStep);
      _snapPoints[1] = Start + Normal * ((t + 1) * SnapPointsStep);
    }
    #endregion

    #region nested classes
    public new class Activator : Math.LinearAlgebra.Geometry.D3.Line.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        Vector3 startPos = (Vector3)data.GetPropertyValue( "Start");
        Vector3 direction = (Vector3)data.GetPropertyValue( "Direction");
        LineTypes type = (LineTypes)data.GetPropertyValue( "Type");

        Line line = new Line(startPos, direction, type);
        // Assigned to the field directly, not through the SnapPointsStep setter; a missing value
        // reads as 0.
        line._snapPointsStep = data.GetPropertyValue<double>( "SnapPointsStep", 0);

        return line;
      }
    }

    /// <summary>
    /// Carries a transformed start, direction and type; IntersectionPoints delegates to
    /// Line.IntersectionPoints with double.MaxValue, not the tolerance argument, while the
    /// containment queries return fixed answers.
    /// </summary>
    public class LineIntersectable : IIntersectable<Vector3>
    {
      private Vector3 _start;
      private Vector3 _direction;
      private LineTypes _type;

      public LineIntersectable( Vector3 start, Vector3 direction, LineTypes type)
      {
        _start = start;
        _direction = direction;
        _type = type;
      }

      public void IntersectionPoints(List<PointIntersection<Vector3>> buffer, Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
      {
        Line.IntersectionPoints( buffer, _start, _direction, _type, lineStart, lineDirection, lineType, double.MaxValue);
      }

      public bool CurveContains(Vector3 point, double tolerance)
      {
        return true;
      }

      public bool Intersects(Vector3 lineStart, Vector3 lineDirection, LineTypes lineType, double tolerance)
      {
        return true;
      }

      public bool Intersects(Vector3 point, double tolerance)
      {
        return true;
      }

      public bool SolidContains(Vector3 point, double tolerance)
      {
        return false;
      }

      public bool SurfaceContains(Vector3 point, double tolerance)
      {
        return false;
      }
    }
    #endregion
  }
}
