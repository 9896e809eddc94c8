/*
 * Wraps the mathematical 3D L-shape so that it can be used as a modelling geometry, forwarding
 * every query, meshing call and parametric-curve evaluation to MathGeometry. Edits to Size,
 * RemovedSize, RemovedCorner, OriginLocation and Mode all go through SetValue, which receives the
 * property name, the new and old values and a lambda that writes into MathGeometry. The four shape
 * names, together with the inherited Transformation, count as mesh changes in DidMeshChanged, so
 * the cached snap points are dropped and MeshChanged fires. Snap points are the transformed
 * corners, built lazily by the base class.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using Helper = LorsaRa.Common.PropertyDefinitions.Helper;

namespace LorsaRa.Modelling.Geometry.D3
{
  public class LShape : GeometryWithTransformation<LorsaRa.Math.LinearAlgebra.Geometry.D3.LShape,Vector3>, IGeometryWithBorderMode<ICurve<Vector3>,Vector3>, IExtrudable, Math.LinearAlgebra.Geometry.D3.IExtrudable, Math.LinearAlgebra.Geometry.D3.IPlanarGeometry, ISurface<Vector3>, IParametricCurve<Vector3>, IGeometryWithBorder<IPoint<Vector3>,Vector3>, IRegion, ICircumference, IArea, IGeometry, Math.LinearAlgebra.Geometry.D3.I2DCollapsible
  {
    /// <summary>
    /// Rebuilds an LShape during deserialization from the "MathGeometry" value that
    /// Geometry.Serialize writes; the inherited FillProperties does nothing, so all state comes
    /// from that one value.
    /// </summary>
    public class Activator : Modelling.Geometry.Geometry<LorsaRa.Math.LinearAlgebra.Geometry.D3.LShape,Vector3>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        // The explicit cast throws if the stored value is not a mathematical LShape, and a null
        // value is passed on to the base constructor's non-null validation.
        return new LShape((LorsaRa.Math.LinearAlgebra.Geometry.D3.LShape)data.GetPropertyValue("MathGeometry"));
      }
    }

    /// <summary>
    /// Static descriptors for the four shape parameters; AvailableProperties exposes them after the
    /// inherited Transformation descriptor.
    /// </summary>
    public static readonly IProperty SizeProperty = Helper.PropertyOf<LShape>("Size",true,false,new Math.ResourceValue<string>("Size"));
    public static readonly IProperty RemovedSizeProperty = Helper.PropertyOf<LShape>("RemovedSize",true,false,new Math.ResourceValue<string>("RemovedSize"));
    public static readonly IProperty RemovedCornerProperty = Helper.PropertyOf<LShape>("RemovedCorner",true,false,new Math.ResourceValue<string>("RemovedCorner"));
    public static readonly IProperty OriginLocationProperty = Helper.PropertyOf<LShape>("OriginLocation",true,false,new ResourceValue<string>("OriginLocation"));

    /// <summary>
    /// Starts from the mathematical LShape's parameterless constructor, so initial dimensions,
    /// corner and origin are whatever that type defaults to.
    /// </summary>
    public LShape() : base(new LorsaRa.Math.LinearAlgebra.Geometry.D3.LShape())
    {}

    public LShape(Size2 size, Size2 removedSize, Math.LinearAlgebra.Geometry.D3.CornerShape.Corner removedCorner, OriginLocation location) : base(new LorsaRa.Math.LinearAlgebra.Geometry.D3.LShape(size,removedSize,removedCorner,location))
    {}

    /// <summary>
    /// Lets the Activator wrap an already deserialized mathematical shape.
    /// </summary>
    protected LShape(LorsaRa.Math.LinearAlgebra.Geometry.D3.LShape geometry) : base(geometry)
    {}

    public Size2 Size
    {
      get {return MathGeometry.Size;}
      // The property name passed here must match the names tested in DidMeshChanged, or a change
      // would not invalidate snap points or raise MeshChanged.
      set {SetValue("Size",value,MathGeometry.Size,()=>MathGeometry.Size = value,throwException:false);}
    }

    public Size2 RemovedSize
    {
      get {return MathGeometry.RemovedSize;}
      set {SetValue("RemovedSize",value,MathGeometry.RemovedSize,()=>MathGeometry.RemovedSize = value,throwException:false);}
    }

    public Math.LinearAlgebra.Geometry.D3.CornerShape.Corner RemovedCorner
    {
      get {return MathGeometry.RemovedCorner;}
      set {SetValue("RemovedCorner",value,MathGeometry.RemovedCorner,()=>MathGeometry.RemovedCorner = value,throwException:false);}
    }

    public OriginLocation OriginLocation
    {
      get {return MathGeometry.OriginLocation;}
      set {SetValue("OriginLocation",value,MathGeometry.OriginLocation,()=>MathGeometry.OriginLocation = value,throwException:false);}
    }

    public override IEnumerable<IProperty> AvailableProperties
    {
      // Order is base properties first, then Size, RemovedSize, RemovedCorner and OriginLocation.
      get {return base.AvailableProperties.Concat(SizeProperty,RemovedSizeProperty,RemovedCornerProperty,OriginLocationProperty);}
    }

    protected override void DoCreateSnapPoints(IList<Tuple<Vector3, SnapPointType>> snapPoints)
    {
      // Uses the transformed corners, so snap points lie in world coordinates and one Corner snap
      // point is added per corner.
      foreach (Vector3 point in MathGeometry.TransformedCorners)
        snapPoints.Add(Tuple.Create(point,SnapPointType.Corner));
    }

    public Math.LinearAlgebra.Geometry.D3.Plane Plane
    {
      get {return MathGeometry.Plane;}
    }

    public Math.LinearAlgebra.Geometry.IGeometry<Vector2> NonTransformed2DEquivalent
    {
      get {return MathGeometry.NonTransformed2DEquivalent;}
    }

    public Math.LinearAlgebra.Geometry.D3.IBoundingRegion BoundingRegion
    {
      get {return MathGeometry.BoundingRegion;}
    }

    public Math.LinearAlgebra.Geometry.D3.PlaneIntersection Intersection(Math.LinearAlgebra.Geometry.D3.Plane plane, double tolerance)
    {
      return MathGeometry.Intersection(plane,tolerance);
    }

    public bool IsClosed
    {
      get {return MathGeometry.IsClosed;}
    }

    public IInterval<double> TInterval
    {
      get {return MathGeometry.TInterval;}
    }

    public Vector3 Position(bool transform, double t)
    {
      return MathGeometry.Position(transform,t);
    }

    public Vector3 Tangent(bool transform, double t)
    {
      return MathGeometry.Tangent(transform,t);
    }

    public int TCount(double step, bool forceSplit)
    {
      return MathGeometry.TCount(step,forceSplit);
    }

    public Vector3 ClosestPointTo(Vector3 point)
    {
      return MathGeometry.ClosestPointTo(point);
    }

    public bool Contains(Vector3 point, double tolerance)
    {
      return MathGeometry.Contains(point,tolerance);
    }

    /// <summary>
    /// The point-border view is not supported; callers must use the curve-border interface, whose
    /// members delegate to MathGeometry.
    /// </summary>
    bool IGeometryWithBorder<IPoint<Vector3>, Vector3>.HasBorder
    {
      get {throw new NotSupportedException();}
    }

    IEnumerable<IPoint<Vector3>> IGeometryWithBorder<IPoint<Vector3>, Vector3>.Border
    {
      get {throw new NotSupportedException();}
    }

    public void Mesh(LorsaRa.Math.LinearAlgebra.Geometry.IMesh<Vector3> mesh, ICurveMeshParameters<Vector3> parameters)
    {
      MathGeometry.Mesh(mesh,parameters);
    }

    /// <summary>
    /// Explicit implementation so the curve border and the point border, which share member names,
    /// can coexist on one class.
    /// </summary>
    bool IGeometryWithBorder<ICurve<Vector3>, Vector3>.HasBorder
    {
      get {return MathGeometry.HasBorder;}
    }

    IEnumerable<ICurve<Vector3>> IGeometryWithBorder<ICurve<Vector3>, Vector3>.Border
    {
      get {return MathGeometry.Border;}
    }

    public void Mesh(LorsaRa.Math.LinearAlgebra.Geometry.IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
    {
      MathGeometry.Mesh(mesh,parameters);
    }

    public GeometryWithBorderModes Mode
    {
      get {return MathGeometry.Mode;}
      // "Mode" is not among the names tested in DidMeshChanged, so a Mode change by itself does
      // not invalidate snap points or raise MeshChanged.
      set {SetValue("Mode",value,MathGeometry.Mode,()=>MathGeometry.Mode = value,throwException:false);}
    }

    public void Flip()
    {
      MathGeometry.Flip();
    }

    public Vector3 Middle
    {
      get {return MathGeometry.Middle;}
    }

    public bool HasCircumference
    {
      get {return MathGeometry.HasCircumference;}
    }

    public double Circumference
    {
      get {return MathGeometry.Circumference;}
    }

    public bool HasArea
    {
      get {return MathGeometry.HasArea;}
    }

    public double Area
    {
      get {return MathGeometry.Area;}
    }

    protected override bool DidMeshChanged(string propertyName)
    {
      // Adds the four shape parameter names to the base test, which recognises only
      // "Transformation"; any other name returns false.
      return propertyName == "Size" || propertyName == "RemovedSize" || propertyName == "RemovedCorner" || propertyName == "OriginLocation" || base.DidMeshChanged(propertyName);
    }
  }
}
