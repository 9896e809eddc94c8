/*
 * Holds the surface mesher and the channel set a surface mesh must carry, on top of the curve
 * settings kept by the base class. The public constructors store a surface mesher and fall back to
 * the default channel declaration when no surface channels are given. Deserialization runs in two
 * steps: Activator.CreateObject builds an empty instance through the protected constructor, then
 * FillProperties reads back the same keys that Serialize writes. Equality, hashing, serialization
 * and the value hash each run the base version first and then add the surface mesher and surface
 * channels.
 */
#region using

using LorsaRa.Common;
using LorsaRa.Common.XML;
using System;

#endregion using

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  /// <summary>
  /// Represents parameters of mesher that meshes a surface.
  /// </summary>
  public class SurfaceMeshParameters<V> : CurveMeshParameters<V>, ISurfaceMeshParameters<V>
    where V : struct, IVector<V, double>
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    public SurfaceMeshParameters(ICurveMesher<V> parametricCurveMesher, ISurfaceMesher<V> parametricSurfaceMesher, double infiniteLength = 100.0)
      : base(parametricCurveMesher, infiniteLength)
    {
      // Checked before it is stored, because GetHashCode and Equals below call into SurfaceMesher
      // without any null check of their own.
      ValidationHelper.ValidateNonNullArgument(parametricSurfaceMesher, "parametricSurfaceMesher");
      this.SurfaceMesher = parametricSurfaceMesher;
      // Surface channels reuse the same default declaration as curves, so RequiredSurfaceChannels
      // is set right after construction.
      RequiredSurfaceChannels = CurveMeshParameters<V>.DefaultChannelSetDeclaration;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public SurfaceMeshParameters(ICurveMesher<V> parametricCurveMesher, ISurfaceMesher<V> parametricSurfaceMesher,
      Channels.ChannelSetDeclaration<V> requiredCurveChannels,
      Channels.ChannelSetDeclaration<V> requiredSurfaceChannel,
      double infiniteLength = 100.0)
      : base(parametricCurveMesher, requiredCurveChannels, infiniteLength)
    {
      ValidationHelper.ValidateNonNullArgument(parametricSurfaceMesher, "parametricSurfaceMesher");
      this.SurfaceMesher = parametricSurfaceMesher;
      // A null surface declaration falls back to the default, so this constructor never leaves
      // RequiredSurfaceChannels null.
      if (requiredSurfaceChannel != null)
        RequiredSurfaceChannels = requiredSurfaceChannel;
      else
        RequiredSurfaceChannels = CurveMeshParameters<V>.DefaultChannelSetDeclaration;
    }


    /// <summary>
    /// Protected ctor.
    /// </summary>
    protected SurfaceMeshParameters(double infiniteLength = 100.0)
      : base(infiniteLength)
    {
      // SurfaceMesher stays null here until Activator.FillProperties assigns it, so GetHashCode
      // and Equals must not run before then.
      RequiredSurfaceChannels = CurveMeshParameters<V>.DefaultChannelSetDeclaration;
    }

    /// <summary>
    /// <see cref="ISurfaceMeshParameters{V}.RequiredSurfaceChannels"/>
    /// </summary>
    public Channels.ChannelSetDeclaration<V> RequiredSurfaceChannels { get; private set; }

    /// <summary>
    /// <see cref="ISurfaceMeshParameters{V}.SurfaceMesher"/>
    /// </summary>
    public ISurfaceMesher<V> SurfaceMesher { get; private set; }

    /// <summary>
    /// <see cref="IMeshingParameters.GetHashCode()"/>
    /// </summary>
    public override int GetHashCode()
    {
      // Adds the three hash codes together, so both surface members must be set; any mesher that
      // compares equal has to give the same hash code.
      return base.GetHashCode() + SurfaceMesher.GetHashCode() + RequiredSurfaceChannels.GetHashCode();
    }

    /// <summary>
    /// <see cref="IMeshingParameters.Equals(IMeshParameters)"/>
    /// </summary>
    public override bool Equals(IMeshParameters<V> other)
    {
      // The curve part is compared first, so the surface members are only looked at when that part
      // already matches.
      if (!base.Equals(other))
        return false;

      // Other may be a plain curve parameter set that passed the base comparison; this cast makes
      // such a pair unequal.
      SurfaceMeshParameters<V> lp = other as SurfaceMeshParameters<V>;
      if (lp == null)
        return false;

      // Relies on the mesher's and the channel declaration's own Equals, not on reference
      // identity.
      return
          RequiredSurfaceChannels.Equals(lp.RequiredSurfaceChannels)
        && SurfaceMesher.Equals(lp.SurfaceMesher);
    }

    /// <summary>
    /// <see cref="ISerializable.Serialize"/>
    /// </summary>
    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);

      // These keys must match the names read back in Activator.FillProperties.
      data.Add(SurfaceMesher, "SurfaceMesher", SerializationType.Unknown);
      data.Add(RequiredSurfaceChannels, "RequiredSurfaceChannels", SerializationType.Unknown);
    }

    /// <summary>
    /// <see cref="MeshParameters{V}.FillGeometryHashCode"/>
    /// </summary>
    protected override void FillGeometryHashCode(MeshParametersValueHash hash)
    {
      base.FillGeometryHashCode(hash);

      // Unlike GetHashCode and Equals, the value hash allows a missing mesher or channel set and
      // just leaves its bytes out.
      if (SurfaceMesher != null)
        SurfaceMesher.AddBytes(hash.ValueHashCodes);

      if (RequiredSurfaceChannels != null)
        RequiredSurfaceChannels.GetBytes(hash.ValueHashCodes);
    }

    /// <summary>
    /// Activator class for parameters.
    /// </summary>
    public new class Activator : CurveMeshParameters<V>.Activator
    {
      /// <summary>
      /// <see cref="IObjectActivator.CreateObject(IDeserializationData)"/>
      /// </summary>
      public override object CreateObject(IDeserializationData data)
      {
        // The fixed 100.0 is only a starting value; the surface mesher and channels stay unset
        // until FillProperties runs.
        return new SurfaceMeshParameters<V>(100.0);
      }

      /// <summary>
      /// <see cref="IObjectActivator.FillProperties(IDeserializationData, object)"/>
      /// </summary>
      public override void FillProperties(IDeserializationData data, object item)
      {
        // The base fills the curve part first, then the two surface members are read from their
        // serialized keys.
        base.FillProperties(data, item);

        (item as SurfaceMeshParameters<V>).SurfaceMesher = data.GetPropertyValue("SurfaceMesher") as ISurfaceMesher<V>;
        (item as SurfaceMeshParameters<V>).RequiredSurfaceChannels = data.GetPropertyValue("RequiredSurfaceChannels") as Channels.ChannelSetDeclaration<V>;
      }
    }
  }
}
