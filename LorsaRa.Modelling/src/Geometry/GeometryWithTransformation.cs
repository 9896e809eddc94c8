/*
 * Extends Geometry with a Transformation that is read and set on the wrapped mathematical geometry
 * and reported through SetValue as "Transformation". That name is the only one this layer treats
 * as a mesh change, so setting it clears the snap-point cache and raises MeshChanged. Subclasses
 * such as LShape extend both AvailableProperties and DidMeshChanged with their own names.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra.Geometry;
using Helper = LorsaRa.Common.PropertyDefinitions.Helper;

namespace LorsaRa.Modelling.Geometry
{
  public abstract class GeometryWithTransformation<T,V> : Geometry<T,V>, IGeometryWithTransformation<V> where T : Math.LinearAlgebra.Geometry.IGeometryWithTransformation<V> where V : struct, IVector<V,double>
  {
    public static readonly IProperty TransformationProperty = Helper.PropertyOf<GeometryWithTransformation<T,V>>("Transformation",true,false,new ResourceValue<string>("Transformation"));

    public GeometryWithTransformation(T geometry) : base(geometry)
    {}

    public override IEnumerable<IProperty> AvailableProperties
    {
      // Appends the Transformation descriptor to the empty base sequence, so it comes before any
      // subclass properties.
      get {return base.AvailableProperties.Concat(TransformationProperty);}
    }

    public bool HasTransformation
    {
      get {return MathGeometry.HasTransformation;}
    }

    public ITransformation<V, double> Transformation
    {
      get {return MathGeometry.Transformation;}
      set 
      {
        SetValue("Transformation",value,MathGeometry.Transformation,()=>MathGeometry.Transformation = value,throwException:false);
      }
    }

    public ITransformation<V,double> InverseTransformation
    {
      get {return MathGeometry.InverseTransformation;}
    }

    protected override bool DidMeshChanged(string propertyName)
    {
      // Does not consult the base method, which is abstract; subclasses call this one and add
      // their own names.
      return propertyName == "Transformation";
    }
  }
}
