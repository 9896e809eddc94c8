/*
 * Models an ellipse or elliptic arc lying in the local XY plane around the origin, placed in space
 * by an optional transformation and optionally flipped to face the other way. It serves the same
 * shape as a parametric curve over an angle t and as a parametric surface over an angle u and a
 * radial scale v, and meshes through whichever mesher the parameters supply. The plane normal and
 * plane offset are computed lazily into NaN-marked fields; InvalidateCachedValues resets them, and
 * Flip calls it. Intersection queries go through a nested class that maps lines and points into
 * the local frame with one combined matrix, tests against z=0 and the half size, and maps hits
 * back out. The flip flag is saved under "Flipped", restored by the Activator and mixed into the
 * geometry hash.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
 using Math=System.Math;

 /// <summary>
 /// Defines a three-dimensional Ellipse.
 /// </summary>
 public class Ellipse
  :Geometry.Ellipse<Vector3>
  ,IParametricSurface<Vector3>
  ,IExtrudable
  ,IPlanarGeometry
  ,IPlaneIntersectable
  ,IMeshable<ISurfaceMeshParameters<Vector3>,Vector3>
  ,IParametricCurve<Vector3>
  ,ICurve<Vector3>
  ,IMeshable<ICurveMeshParameters<Vector3>,Vector3>
  ,I2DCollapsible
 {
  #region types
  /// <summary>
  /// The two-dimensional intersectable of a <see cref="Ellipse">Ellipse</see> instance.
  /// </summary>
  public class EllipseIntersectable
   :IIntersectable<Vector3>
  {
   /// <summary>
   /// Constructor.
   /// </summary>
   public EllipseIntersectable(Size2 halfSize, MatrixD3 transformation, bool curve)
   {
    // The half size is in local units, the matrix maps local to world space, and the curve flag
    // makes point queries test the rim instead of the filled area.
    _halfSize=halfSize;
    _transformation=transformation;
    _curve=curve;
   }

   /// <summary><see cref="ILineIntersectable{TPoint}.IntersectionPoints">See interface.</see></summary>
   public void IntersectionPoints(List<PointIntersection<Vector3>> buffer,
                                  Vector3 lineStart,Vector3 lineDirection,
                                  LineTypes lineType,double tolerance)
   {
    // Moves the line into the local frame, where the ellipse lies in z=0 around the origin, so the
    // containment tests can use plain half-size arithmetic.
    _transformation.Inverse.TransformLine(ref lineStart,ref lineDirection);

    Vector3 point=Vector3.Zero;

    // A hit needs the line to cross z=0, as allowed by the line type, at a point whose X1 and X2
    // fall inside the filled ellipse with both half axes grown by the tolerance.
    if(Line.ZValueIntersection(0,lineStart,lineDirection,lineType,tolerance,ref point))
     if(Geometry.Ellipse<Vector3>.EllipseSurfaceContains(_halfSize+new Vector2(tolerance),point.X12))
     {
      // Local +z is reported as the hit direction; mapping it with the same matrix gives the world
      // normal, which points along -z locally when the flip rotation is part of the matrix.
      Vector3 direction=Vector3.E3;

      _transformation.TransformLine(ref point,ref direction);

      buffer.Add(new PointIntersection<Vector3>(point,direction));
     }
   }
   /// <summary><see cref="ILineIntersectable{TPoint}.Intersects">See interface.</see></summary>
   public bool Intersects(Vector3 lineStart,Vector3 lineDirection,
                          LineTypes lineType,double tolerance)
   {
    _transformation.Inverse.TransformLine(ref lineStart,ref lineDirection);

    Vector3 point=Vector3.Zero;

    return
      Line.ZValueIntersection(0,lineStart,lineDirection,lineType,tolerance,ref point)
      &&
      Geometry.Ellipse<Vector3>.EllipseSurfaceContains(_halfSize+new Vector2(tolerance),point.X12);
   }

   /// <summary><see cref="IPointIntersectable{TPoint}.Intersects">See interface.</see></summary>
   public bool Intersects(Vector3 point,double tolerance)
   {
    _transformation.Inverse.TransformPoint(ref point);

    // A point more than the tolerance off the plane is rejected; for example, with tolerance 0.01
    // a local z of 0.02 returns false before any in-plane test.
    if(Math.Abs(point.X3)>tolerance)
     return false;

    // A border-only ellipse checks distance to the rim, while a filled one tests containment
    // inside the half size grown by the tolerance on each axis.
    if(_curve)
     return Geometry.Ellipse<Vector3>.EllipseCurveContains(_halfSize,point.X12,tolerance);

    return Geometry.Ellipse<Vector3>.EllipseSurfaceContains(_halfSize+new Vector2(tolerance),point.X12);
   }

   /// <summary>
   /// Is always <c>false</c>.
   /// </summary>
   public bool SolidContains(Vector3 point,double tolerance)
   {
    return false;
   }
   /// <summary>
   /// If <c>curve==false</c> it returns the same result as <see cref="EllipseIntersectable.Intersects">Intersects</see>.
   /// Otherwise the same result as <see cref="EllipseIntersectable.CurveContains">CurveContains</see>.
   /// </summary>
   public bool SurfaceContains(Vector3 point,double tolerance)
   {
    // Delegating to Intersects means the curve flag also decides this result, so a border-only
    // ellipse reports only points near its rim.
    return Intersects(point,tolerance);
   }
   /// <summary>
   /// Checks whether the point lies on the curve of the ellipse within the tolerance.
   /// </summary>
   public bool CurveContains(Vector3 point,double tolerance)
   {
    _transformation.Inverse.TransformPoint(ref point);

    if(Math.Abs(point.X3)>tolerance)
     return false;

    return Geometry.Ellipse<Vector3>.EllipseCurveContains(_halfSize,point.X12,tolerance);
   }

   bool _curve;
   Size2 _halfSize;
   MatrixD3 _transformation;
  }
  /// <summary>
  /// Supplies the save and load functionality of an <see cref="Ellipse">Ellipse</see> instance.
  /// </summary>
  public new class Activator
   :Geometry.Ellipse<Vector3>.Activator
  {
   /// <summary>
   /// Constructor.
   /// </summary>
   public Activator()
   {
   }

   /// <summary>
   /// Creates a new <see cref="Ellipse">Ellipse</see> instance.
   /// </summary>
   public override object CreateObject(IDeserializationData data)
   {
    // An empty instance is enough here because FillProperties loads all state afterwards.
    return new Ellipse();
   }

   /// <summary>
   /// Fills the properties of the <see cref="Ellipse">Ellipse</see> instance with the data.
   /// </summary>
   public override void FillProperties(IDeserializationData data,object item)
   {
    // Inherited state is loaded first; a missing "Flipped" value reads as false, so older data
    // comes back unflipped.
    base.FillProperties(data,item);

    (item as Ellipse).IsFlipped=data.GetPropertyValue<bool>("Flipped",false);
   }
  }
  #endregion
  #region members
  /// <summary>
  /// Cached plane data; NaN means not yet computed, and PlaneNormal tests only the X1 component for
  /// that.
  /// </summary>
  Vector3 _planeNormal;
  double _planeD;
  #endregion
  #region constructors
  /// <summary>
  /// Constructor.
  /// </summary>
  public Ellipse()
  {
   // Marks both caches unset so the first read of PlaneNormal or PlaneD computes them.
   _planeD=double.NaN;
   _planeNormal=Vector3.NaN;
  }
  /// <summary>
  /// Constructor.
  /// </summary>
  public Ellipse(Size2 size,GeometryWithBorderModes mode=GeometryWithBorderModes.All,IInterval<double> arcInterval=null,ITransformation<Vector3,double> transformation=null)
   :base(size,mode,arcInterval,ArcModes.Open,transformation)
  {
   _planeD=double.NaN;
   _planeNormal=Vector3.NaN;
  }
  /// <summary>
  /// Constructor.
  /// </summary>
  public Ellipse(double diameter,GeometryWithBorderModes mode=GeometryWithBorderModes.All,ITransformation<Vector3,double> transformation=null)
   :base(diameter,mode,transformation)
  {
   _planeD=double.NaN;
   _planeNormal=Vector3.NaN;
  }
  /// <summary>
  /// Constructor.
  /// </summary>
  public Ellipse(double diameter,GeometryWithBorderModes mode,IInterval<double> arcInterval,ITransformation<Vector3,double> transformation=null)
   :base(diameter,mode,arcInterval,ArcModes.Open,transformation)
  {
   _planeD=double.NaN;
   _planeNormal=Vector3.NaN;
  }
  /// <summary>
  /// Constructor.
  /// </summary>
  public Ellipse(double width,double height,GeometryWithBorderModes mode=GeometryWithBorderModes.All,ITransformation<Vector3,double> transformation=null)
   :base(new Size2(width,height),mode,transformation)
  {
   _planeD=double.NaN;
   _planeNormal=Vector3.NaN;
  }
  #endregion

  #region methods
  /// <summary>
  /// This geometry is symmetric to the XY plane. This means the 3D object looking towards negative z.
  /// With <see cref="Flip">Flip</see> this can be changed. If the geometry is not flipped it is
  /// a transformation of the two dimensional instance, looking in the direction of positive z.
  /// </summary>
  public void Flip()
  {
   // Toggling alone would leave a cached normal with the old sign; clearing the caches makes the
   // next PlaneNormal read pick up the new orientation.
   IsFlipped=!IsFlipped;
   InvalidateCachedValues();
  }

  #region properties
  /// <summary>
  /// The middle of the <c>Geometry</c>.
  /// </summary>
  public Vector3 Middle
  {
   get
   {
    // The centre is the local origin, so with a transformation it is just the transformed origin.
    if(HasTransformation)
     return Transformation.TransformPoint(Vector3.Zero);

    return Vector3.Zero;
   }
  }
  #endregion
  #endregion

  #region Geometry
  /// <summary><see cref="IGeometry.Dimension">See interface.</see></summary>
  public override int Dimension
  {
   get
   {
    return 3;
   }
  }
  #endregion
  #region IExtrudable
  /// <summary>
  /// The corners created by <c>Helper.CreateCorners</c>, transformed by the <c>Transformation</c> if there is one.
  /// </summary>
  public Vector3[] TransformedCorners
  {
   get
   {
    // A new array is built on each read, so transforming it in place never touches shared data.
    Vector3[] corners=Helper.CreateCorners(HalfSize);

    if(Transformation!=null)
     Transformation.TransformPoints(corners);

    return corners;
   }
  }
  #endregion
  #region IPlanarGeometry
  /// <summary>
  /// If <c>double.IsNaN(this.PlaneNormal.X1)</c> it is initalized by the result of <c>Helper.PlaneNormal12Transformed</c>.
  /// </summary>
  public Vector3 PlaneNormal
  {
   get
   {
    // The computed normal is negated when flipped, so everything derived from it, including PlaneD
    // and the surface normals, follows the flip.
    if(double.IsNaN(_planeNormal.X1))
    {
     _planeNormal=Helper.PlaneNormal12Transformed(this);

     if(IsFlipped)
      _planeNormal=-_planeNormal;
    }

    return _planeNormal;
   }
  }
  /// <summary>
  /// If <c>double.IsNaN(this.PlaneD)</c> it is initalized by the result of <c>Helper.PlaneD12Transformed</c>.
  /// </summary>
  public double PlaneD
  {
   get
   {
    // PlaneD reads PlaneNormal, so it is derived from the flip-aware normal and fills that cache
    // as well when it is empty.
    if(double.IsNaN(_planeD))
     _planeD=Helper.PlaneD12Transformed(this,PlaneNormal);

    return _planeD;
   }
  }
  #endregion

  /// <summary>
  /// Creates a two-dimensional uninitialized clone of this instance.
  /// </summary>
  /// <returns>The two-dimensional uninitialized clone of this instance.</returns>
  public Geometry.IGeometry<Vector2> CreateNonTransformed2DEquivalent()
  {
   // The 2D shape gets the full size, for example half size 3 by 2 becomes 6 by 4, and carries
   // neither the transformation nor the flip.
   return new Geometry.D2.Ellipse(HalfSize*2,Mode,ArcInterval,ArcMode);
  }

  #region IParametricCurve
  bool IParametricCurve<Vector3>.IsClosed
  {
   get
   {
    return !IsArc;
   }
  }
  IInterval<double> IParametricCurve<Vector3>.TInterval
  {
   get
   {
    // An arc always uses its own interval; otherwise the flip picks the inverted interval so the
    // curve is walked in the opposite direction.
    if(IsArc)
     return ArcInterval;

    if(!IsFlipped)
     return Geometry.Ellipse<Vector2>.IntervalT;

    return Geometry.Ellipse<Vector2>.IntervalTInverted;
   }
  }
  int IParametricCurve<Vector3>.TCount(double step,bool forceSplit)
  {
   // Steps are the circumference divided by the step length, rounded up and raised to MinMeshStep;
   // circumference 10 with step 3 gives ceil(3.33)=4 unless the minimum is larger.
   int ret=Convert.ToInt32(Math.Ceiling(Circumference/step));

   if(ret<MeshParameters<Vector2>.MinMeshStep)
    ret=MeshParameters<Vector2>.MinMeshStep;

   return ret;
  }
  void IParametricCurve<Vector3>.Positions(
    bool transform,
    double[] ts,
    IList<Vector3> positions)
  {
   // The entry count before appending is kept so the transformation below is applied only to the
   // points this call adds.
   int count=positions.Count;

   foreach(double t in ts)
    positions.Add(
      new Vector3(Geometry.Ellipse<Vector3>.PositionX1(HalfSize.Width,Math.Cos(t)),
                  Geometry.Ellipse<Vector3>.PositionX2(HalfSize.Height,Math.Sin(t)),
                  0));

   if(transform && HasTransformation)
    LinearAlgebra.Helper.TransformPoints(positions,Transformation,count,positions.Count-count);
  }
  void IParametricCurve<Vector3>.Tangents(
    bool transform,
    double[] ts,
    IList<Vector3> tangents)
  {
   int count=tangents.Count;

   foreach(double t in ts)
   {
    Vector3 tangent=new Vector3(Geometry.Ellipse<Vector3>.TangentX1(HalfSize.Width,Math.Sin(t)),
                                Geometry.Ellipse<Vector3>.TangentX2(HalfSize.Height,Math.Cos(t)),
                                0);

    // Flipped ellipses reverse the tangent so it matches the reversed parameter direction.
    if(IsFlipped)
     tangent.Negate();

    tangents.Add(tangent);
   }

   if(transform && HasTransformation)
    LinearAlgebra.Helper.TransformVectors(tangents,Transformation,count,tangents.Count-count);
  }
  #endregion
  #region IParametricSurface
  bool IParametricSurface<Vector3>.UClosed
  {
   get
   {
    return !IsArc;
   }
  }
  bool IParametricSurface<Vector3>.VBeginGrouped
  {
   get
   {
    // Positions scale both half axes by v, so at v=0 every u maps to the centre, which is why the
    // start of the v range is grouped and its end is not.
    return true;
   }
  }
  bool IParametricSurface<Vector3>.VEndGrouped
  {
   get
   {
    return false;
   }
  }

  IInterval<double> IParametricSurface<Vector3>.UInterval
  {
   get
   {
    // The flip choice here is the reverse of the curve's TInterval: an unflipped surface uses the
    // inverted interval.
    if(IsArc)
     return ArcInterval;

    if(!IsFlipped)
     return Ellipse<Vector2>.IntervalTInverted;

    return Ellipse<Vector2>.IntervalT;
   }
  }
  IInterval<double> IParametricSurface<Vector3>.VInterval
  {
   get
   {
    return Geometry.Ellipse<Vector3>.IntervalV;
   }
  }

  int IParametricSurface<Vector3>.UCount(double step,bool forceSplit)
  {
   int ret=Convert.ToInt32(Math.Ceiling(Circumference/step));

   if(ret<MeshParameters<Vector2>.MinMeshStep)
    ret=MeshParameters<Vector2>.MinMeshStep;

   return ret;
  }
  int IParametricSurface<Vector3>.VCount(double step,bool forceSplit)
  {
   // With forced splitting the count is the larger half axis over the step, rounded up and at
   // least 2; half size 5 by 3 with step 2 gives ceil(2.5)=3. Without it two rows are used.
   if(forceSplit)
   {
    int count=Convert.ToInt32(Math.Ceiling(Math.Max(HalfSize.Width,HalfSize.Height)/step));

    if(count<2)
     count=2;

    return count;
   }

   return 2;
  }

  void IParametricSurface<Vector3>.Positions(bool transform,
                                             Vector2[] uvs,
                                             IList<Vector3> positions)
  {
   int count=positions.Count;

   foreach(Vector2 uv in uvs)
   {
    double u=uv.X1;
    double v=uv.X2;

    double cosT=Math.Cos(u);
    double sinT=Math.Sin(u);

    // v scales the radius along both axes, so one u traces a ray from the centre outwards, all at
    // local z=0.
    positions.Add(
      new Vector3(Geometry.Ellipse<Vector3>.PositionX1(HalfSize.Width* v,cosT),
                  Geometry.Ellipse<Vector3>.PositionX2(HalfSize.Height*v,sinT),
                  0));
   }

   if(transform && HasTransformation)
    LinearAlgebra.Helper.TransformPoints(positions,Transformation,count,positions.Count-count);
  }
  void IParametricSurface<Vector3>.Normals(bool transform,
                                           Vector2[] uvs,
                                           IList<Vector3> normals)
  {
   // Every vertex gets the same flip-aware plane normal, and the transform flag is not consulted
   // for it.
   Vector3 normal=PlaneNormal;

   for(int i=0;i<uvs.Length;++i)
    normals.Add(normal);
  }
  void IParametricSurface<Vector3>.TextureCoordinates(
    Vector2[] uvs,
    IList<Vector2> textureCoordinates)
  {
   // Texture coordinates divide the local point by the full size and add 0.5, so a point at local
   // x equal to the half width maps to 1; the second coordinate is then negated, putting it in the
   // range -1 to 0.
   Size2 size=HalfSize*2;
    
   foreach(Vector2 uv in uvs)
   {
    double u=uv.X1;
    double v=uv.X2;

    Vector2 point2D=new Vector2(
     Geometry.Ellipse<Vector2>.PositionX1(HalfSize.Width* v,Math.Cos(u)),
     Geometry.Ellipse<Vector2>.PositionX2(HalfSize.Height*v,Math.Sin(u)));

    textureCoordinates.Add(
     new Vector2((point2D.X1/size.Width+0.5) ,(point2D.X2/size.Height+0.5)*-1));
   }
  }
  #endregion

  /// <summary><see cref="IPlaneIntersectable.Intersection">See interface.</see></summary>
  public PlaneIntersection Intersection(Vector3 normal,
                                        double d,double tolerance)
  {
   // The plane intersection is computed from the bounding box, not from the ellipse shape itself.
   return (BoundingBox as BoundingBox).Intersection(normal,d,tolerance);
  }

  /// <summary><see cref="IIntersectableSource{TPoint}.CreateIntersectable">See interface.</see></summary>
  public override IIntersectable<Vector3> CreateIntersectable(ITransformation<Vector3,double> transformation)
  {
   // Order matters: the flip rotation comes first, then the ellipse's own transformation, then the
   // caller's. A half turn about E2 maps (x,y,z) to (-x,y,-z), keeping the x-symmetric outline and
   // reversing its normal.
   ITransformation<Vector3,double> transformation2=null;

   if(IsFlipped)
    transformation2=transformation2.AppendIfNotNull(MatrixD3.Rotation(Vector3.E2,Math.PI));

   transformation2=transformation2.AppendIfNotNull(Transformation);
   transformation2=transformation2.AppendIfNotNull(transformation);

   // A mode without an interior yields an intersectable that tests against the rim only.
   return new Ellipse.EllipseIntersectable(HalfSize,
                                           transformation2.ToMatrixD3(),
                                           !Geometry.Helper.IsInterior(Mode));
  }

  #region IMeshable
  /// <summary><see cref="ICurve{TPoint}.IsValid">See interface.</see></summary>
  public bool IsValidCurve
  {
   get
   {
    // A usable curve needs a circumference, a full ellipse or an arc of positive length, and a
    // mode that includes the border.
    if(HalfSize.HasCircumference)
     if(!IsArc || LorsaRa.Common.Containments.Helper.Length(ArcInterval)>0)
      return Geometry.Helper.IsBorder(Mode);

    return false;
   }
  }
  /// <summary>
  /// Calculates the closest point to <c>point</c> that lies on the curve.
  /// </summary>
  /// <param name="point">The source point.</param>
  /// <returns>The closest point on the curve.</returns>
  Vector3 ICurve<Vector3>.ClosestPointTo(Vector3 point)
  {
   // The projection is done in the local frame, where the result gets z=0, and then mapped back to
   // world space.
   if(HasTransformation)
    InverseTransformation.TransformPoint(ref point);

   Vector3 ret=new Vector3(DoClosestPointTo(point.X12,false),0);

   if(HasTransformation)
    Transformation.TransformPoint(ref ret);

   return ret;
  }

  /// <summary><see cref="ISurface{TPoint}.IsValid">See interface.</see></summary>
  public bool IsValidSurface
  {
   get
   {
    // A surface needs area, and an arc counts only when its mode is not Open and its interval has
    // positive length.
    return HalfSize.HasArea && (!IsArc || ArcMode!=ArcModes.Open && LorsaRa.Common.Containments.Helper.Length(ArcInterval)>0);
   }
  }
  /// <summary>
  /// Calculates the closest point to <c>point</c> that lies
  /// on the surface of the <see cref="Geometry">Geometry</see> instance.
  /// </summary>
  /// <param name="point">The source point.</param>
  /// <returns>The closest point on the surface.</returns>
  public Vector3 ClosestPointTo(Vector3 point)
  {
   // Border-only ellipses have no interior, so the nearest point is taken on the rim through the
   // curve projection.
   if(Mode==GeometryWithBorderModes.Border)
    return ((ICurve<Vector3>)this).ClosestPointTo(point);

   if(HasTransformation)
    InverseTransformation.TransformPoint(ref point);

   Vector3 ret=new Vector3(DoClosestPointTo(point.X12,true),0);

   if(HasTransformation)
    Transformation.TransformPoint(ref ret);

   return ret;
  }

  /// <summary><see cref="IMeshable{TMeshParameters,TPoint}.Mesh">See interface.</see></summary>
  public void Mesh(IMesh<Vector3> mesh,ICurveMeshParameters<Vector3> parameters)
  {
   if(IsValidCurve)
    parameters.CurveMesher.Mesh(this,mesh,parameters);
  }

  /// <summary><see cref="IMeshable{TMeshParameters,TPoint}.Mesh">See interface.</see></summary>
  public void Mesh(IMesh<Vector3> mesh,ISurfaceMeshParameters<Vector3> parameters)
  {
   // A surface mesh target gets the surface mesher; any other target is meshed as a curve even
   // though surface parameters were passed.
   if(mesh is ISurface<Vector3>)
   {
    if(IsValidSurface)
     parameters.SurfaceMesher.Mesh(this,mesh,parameters);
   }
   else if(IsValidCurve)
    parameters.CurveMesher.Mesh(this,mesh,parameters);
  }
  #endregion
  #region properties
  /// <summary>
  /// The flip status of the ellipse.
  /// </summary>
  public bool IsFlipped
  {
   get;
   private set;
  }
  #endregion

  #region INotifyChanged
  /// <summary><see cref="INotifyChanged.InvalidateCachedValues">See interface.</see></summary>
  public override void InvalidateCachedValues()
  {
   base.InvalidateCachedValues();

   // Resets both plane caches so they are recomputed from the current transformation and flip
   // state on next access.
   _planeD=double.NaN;
   _planeNormal=Vector3.NaN;
  }

  /// <summary><see cref="IDataSource.Serialize">See interface.</see></summary>
  public override void Serialize(ISerializationData data)
  {
   base.Serialize(data);

   // The key must match the one read by Activator.FillProperties.
   data.AddValueType<bool>(IsFlipped,"Flipped");
  }
  #endregion

  /// <summary><see cref="IModellingGeometry{TPoint}.GrowBoundingBox">See interface.</see></summary>
  public override void GrowBoundingBox(ref Vector3 minCorner,ref Vector3 maxCorner,
                                       ITransformation<Vector3,double> transformation)
  {
   // A full ellipse grows the box by its transformed corners; arcs are sampled along their
   // parameter range instead.
   if(ArcInterval==null)
   {
    Helper.Grow(TransformedCorners,ref minCorner,ref maxCorner,transformation);

    return;
   }

   const int pointCount=7;

   List<Vector3> points=new List<Vector3>(pointCount);

   double[] ts=new double[pointCount];

   double t=ArcInterval.FromValue;
   // Seven samples split the arc into six equal parts, endpoints included; an interval from 0 to 3
   // gives t = 0, 0.5, 1 and so on up to 3.
   double step=LorsaRa.Common.Containments.Helper.Length(ArcInterval)/(pointCount-1);

   for(int i=0;i<pointCount;++i)
   {
    ts[i]=t;

    t+=step;
   }

   ((IParametricCurve<Vector3>)this).Positions(true,ts,points);

   // The samples already carry the ellipse's own transformation; Grow receives the caller's
   // transformation separately.
   Helper.Grow(points,ref minCorner,ref maxCorner,transformation);
  }

  /// <summary><see cref="IModellingGeometry{TPoint}.FillGeometryHashCode">See interface.</see></summary>
  public override void FillGeometryHashCode(GeometryValueHash hash)
  {
   base.FillGeometryHashCode(hash);

   // Appending the flag bytes makes flipped and unflipped ellipses of equal shape hash
   // differently.
   hash.ValueHashCodes.AddRange(BitConverter.GetBytes(IsFlipped));
  }
 }
}
