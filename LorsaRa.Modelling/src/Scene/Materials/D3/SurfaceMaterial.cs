/*
 * Fixes the generic surface material to Vector3 coordinates. The wire is exposed as the 3D
 * CurveMaterial, Clone is narrowed, and the Activator creates an empty instance for
 * deserialization.
 */
using System;

using LorsaRa.Common.Colors;
using LorsaRa.Common.XML;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Materials.D3
{
  public class SurfaceMaterial : Materials.SurfaceMaterial<Vector3>
  {
    /// <summary>
    /// The base also receives whether a fill brush was given, so a null fill produces a material
    /// with that flag false.
    /// </summary>
    public SurfaceMaterial(
      SurfaceModes mode, IBrush fill, ISurfaceMeshParameters<Vector3> meshParameters,
      CurveMaterial wire)
      : base(mode, null != fill, fill, meshParameters, wire)
    {
    }

    /// <summary>
    /// The nested Activator can call this protected constructor because nested types can reach
    /// their container's members.
    /// </summary>
    protected SurfaceMaterial()
    {
    }

    public new CurveMaterial Wire
    {
      get
      {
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

    public new class Activator : Materials.SurfaceMaterial<Vector3>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        return new SurfaceMaterial();
      }
    }
  }
}
