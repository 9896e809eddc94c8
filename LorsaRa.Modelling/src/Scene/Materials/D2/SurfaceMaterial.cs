/*
 * Fixes the generic surface material to Vector2 coordinates. The wire is exposed as the 2D
 * CurveMaterial, Clone is narrowed to the 2D type, and the Activator creates an instance for
 * deserialization.
 */
using System;

using LorsaRa.Common.Colors;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Materials.D2
{
  public class SurfaceMaterial : Materials.SurfaceMaterial<Vector2>
  {
    public SurfaceMaterial(
      SurfaceModes mode, IBrush fill,
      ISurfaceMeshParameters<Vector2> meshParameters, CurveMaterial wire)
      : base(mode, fill, meshParameters, wire)
    {
    }

    public SurfaceMaterial()
    {
    }

    public new CurveMaterial Wire
    {
      get
      {
        // A wire held by the base that is not a 2D CurveMaterial reads as null through this
        // property.
        return base.Wire as CurveMaterial;
      }
      set
      {
        base.Wire = value;
      }
    }

    public new SurfaceMaterial Clone()
    {
      return base.Clone() as SurfaceMaterial;
    }

    public new class Activator : Materials.SurfaceMaterial<Vector2>.Activator
    {
      /// <summary>
      /// Returns a material made by the parameterless constructor; no saved value is read in this
      /// method.
      /// </summary>
      public override object CreateObject(IDeserializationData data)
      {
        return new SurfaceMaterial();
      }
    }
  }
}
