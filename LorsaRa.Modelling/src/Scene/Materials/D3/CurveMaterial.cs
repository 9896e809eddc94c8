/*
 * Fixes the generic curve material to Vector3 coordinates. It narrows Clone to return the 3D type
 * and supplies a deserialization Activator that builds a 3D instance from the saved thickness,
 * fill, dash style and mesh parameters.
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
  public class CurveMaterial : Materials.CurveMaterial<Vector3>
  {
    public CurveMaterial(
      double thickness, IBrush fill, CurveDashStyle style, ICurveMeshParameters<Vector3> meshParameters)
      : base(thickness, fill, style, meshParameters)
    {
    }

    public CurveMaterial()
    {
    }

    public new CurveMaterial Clone()
    {
      // The base clone is converted with as, so a clone that is not this 3D type comes back as
      // null rather than throwing.
      return base.Clone() as CurveMaterial;
    }

    public new class Activator : Materials.CurveMaterial<Vector3>.Activator
    {
      /// <summary>
      /// Fill, Style and MeshParameters are read with null passed as the second argument, while
      /// Thickness is read by type alone.
      /// </summary>
      public override object CreateObject(IDeserializationData data)
      {
        // Built from the saved values, as the base Activator builds its material; no
        // properties are filled in afterwards.
        return new CurveMaterial(
          data.GetPropertyValue<double>("Thickness"),
          data.GetPropertyValue("Fill", (IBrush)null),
          data.GetPropertyValue("Style", (CurveDashStyle)null),
          data.GetPropertyValue("MeshParameters", (ICurveMeshParameters<Vector3>)null));
      }
    }
  }
}
