/*
 * Describes how a surface is drawn: a mode, a fill brush, mesh parameters and an optional wire
 * material. The static constructor registers property descriptors for Mode, Fill and Wire, which
 * AvailableProperties exposes. Instances are not edited in place; the CloneWithChange overloads
 * build new instances through the validating public constructor. Serialize writes four named
 * values, and the nested Activator reads them back by the same names after creating an empty
 * instance through the protected parameterless constructor.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using System;
using System.Collections.Generic;
using Helper = LorsaRa.Common.PropertyDefinitions.Helper;

namespace LorsaRa.Modelling.Scene.Materials
{
  public class SurfaceMaterial<V> : IMaterial<V>, ICloneable
    where V : struct, IVector<V, Double>
  {
    public static readonly IProperty ModeProperty;
    public static readonly IProperty FillProperty;
    public static readonly IProperty WireProperty;

    #region Constructors
    public SurfaceMaterial(SurfaceModes mode, IBrush fill, ISurfaceMeshParameters<V> meshParameters, CurveMaterial<V> wire)
      : this(mode, true, fill, meshParameters, wire)
    {}

    public SurfaceMaterial(IBrush fill, ISurfaceMeshParameters<V> meshParameters)
      : this(SurfaceModes.Fill, true, fill, meshParameters, null)
    {}

    protected SurfaceMaterial()
    {}

    /// <summary>
    /// Fill is required only when checkFill is true and Helper.IsFilled reports the mode as filled,
    /// so a mode that is not filled may carry a null brush. Both public constructors pass true.
    /// Mesh parameters are always required, and wire may be null, as the fill-only constructor
    /// shows.
    /// </summary>
    protected SurfaceMaterial(SurfaceModes mode, bool checkFill, IBrush fill, ISurfaceMeshParameters<V> meshParameters, CurveMaterial<V> wire)
    {
      if (checkFill && LorsaRa.Modelling.Materials.Helper.IsFilled(mode))
      {
        ValidationHelper.ValidateNonNullArgument(fill, "fill");
      }

      ValidationHelper.ValidateNonNullArgument(meshParameters, "meshParameters");

      this.Mode = mode;
      this.Fill = fill;
      this.MeshParameters = meshParameters;
      this.Wire = wire;
    }
    #endregion
    /// <summary>
    /// A static constructor runs once for each closed type V, so every vector type gets its own set
    /// of descriptors. Fill gets a display name from the "Fill" resource, and Mode and Wire get
    /// explicit metadata flags.
    /// </summary>
    static SurfaceMaterial()
    {
      ModeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SurfaceMaterial<V>>("Mode", true, false);
      Metadata.IsReadOnly[ModeProperty.Metadata] = false;
      Metadata.IsReadOnlyValue[ModeProperty.Metadata] = true;
      Metadata.IsReadOnlyValueAccess[ModeProperty.Metadata] = false;

      FillProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SurfaceMaterial<V>>("Fill", false, false, new ResourceValue<string>("Fill"));

      WireProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SurfaceMaterial<V>>("Wire", true, false);
      Metadata.IsReadOnly[WireProperty.Metadata] = false;
      Metadata.IsReadOnlyValue[WireProperty.Metadata] = false;
      Metadata.IsReadOnlyValueAccess[WireProperty.Metadata] = false;
    }

    #region Properties
    /// <summary>
    /// Gets the surface mode
    /// </summary>
    public SurfaceModes Mode { get; private set; }

    /// <summary>
    /// Gets the fill brush
    /// </summary>
    public IBrush Fill { get; private set; }

    /// <summary>
    /// Gets the tessellation parameters
    /// </summary>
    public ISurfaceMeshParameters<V> MeshParameters { get; private set; }

    /// <summary>
    /// Gets the wire frame
    /// </summary>
    public CurveMaterial<V> Wire { get; protected set; }
    #endregion

    /// <summary>
    /// Virtual so derived materials can add descriptors. Base order is Mode, Fill, Wire.
    /// </summary>
    public virtual IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        yield return ModeProperty;
        yield return FillProperty;
        yield return WireProperty;
      }
    }

    #region ISerializable Members
    /// <summary>
    /// The names written here must match the names Activator.FillProperties reads.
    /// </summary>
    public virtual void Serialize(ISerializationData data)
    {
      data.AddValueType(this.Mode, "Mode");
      data.Add(this.Fill, "Fill", SerializationType.Unknown);
      data.Add(this.MeshParameters, "MeshParameters", SerializationType.Unknown);
      data.AddReferenceType(this.Wire, "Wire");
    }
    #endregion

    #region ICloneable Members
    public object Clone()
    {
      return this;
    }
    #endregion

    #region Duplicate methods
    /// <summary>
    /// Keeps the current mode, fill and mesh parameters. Because this goes through the public
    /// constructor, a filled mode with a null Fill throws.
    /// </summary>
    public SurfaceMaterial<V> CloneWithChange(CurveMaterial<V> wire)
    {
      return new SurfaceMaterial<V>(Mode, Fill, MeshParameters, wire);
    }

    public SurfaceMaterial<V> CloneWithChange(CurveMaterial<V> wire, IBrush fill)
    {
      return new SurfaceMaterial<V>(Mode, fill, MeshParameters, wire);
    }

    /// <summary>
    /// Mode, wire and fill are all taken as given, with no fallback to the current values.
    /// </summary>
    public SurfaceMaterial<V> CloneWithChange(SurfaceModes mode, CurveMaterial<V> wire, IBrush fill)
    {
      return new SurfaceMaterial<V>(mode, fill, MeshParameters, wire);
    }

    /// <summary>
    /// Unlike the other overloads, a null fill keeps the current Fill, and the current Wire is
    /// reused.
    /// </summary>
    public SurfaceMaterial<V> CloneWithChange(IBrush fill)
    {
      return new SurfaceMaterial<V>(Mode, fill ?? Fill, MeshParameters, Wire);
    }
    #endregion

    #region Equals methods
    /// <summary>
    /// Two references to the same instance, including two nulls, return true, and one null returns
    /// false. Fill goes through object.Equals so null brushes compare cleanly. MeshParameters uses
    /// its own Equals, relying on the constructor's non-null check. Wire is delegated to
    /// CurveMaterial.Equals.
    /// </summary>
    public static bool Equals(SurfaceMaterial<V> x, SurfaceMaterial<V> y)
    {
      if (object.ReferenceEquals(x, y))
        return true;

      if (x == null || y == null)
        return false;

      if (x.Mode != y.Mode)
        return false;

      if (!object.Equals(x.Fill, y.Fill))
        return false;

      if (!x.MeshParameters.Equals(y.MeshParameters))
        return false;

      if (!CurveMaterial<V>.Equals(x.Wire, y.Wire))
        return false;

      return true;
    }
    #endregion

    #region Activator
    /// <summary>
    /// Loading is two-step: CreateObject returns an empty instance without validation, and
    /// FillProperties then assigns each stored value through the private setters. Each value is
    /// cast directly, so stored types must match the property types.
    /// </summary>
    public class Activator : IObjectActivator
    {
      public bool CanFillProperties
      {
        get
        {
          return true;
        }
      }

      #region IObjectActivator Members
      /// <summary>
      /// Uses the protected constructor, so all four properties hold defaults until FillProperties
      /// runs.
      /// </summary>
      public virtual object CreateObject(IDeserializationData data)
      {
        return new SurfaceMaterial<V>();
      }

      public virtual void FillProperties(IDeserializationData data, object item)
      {
        (item as SurfaceMaterial<V>).Mode = (SurfaceModes)data.GetPropertyValue("Mode");
        (item as SurfaceMaterial<V>).Fill = (IBrush)data.GetPropertyValue("Fill");
        (item as SurfaceMaterial<V>).MeshParameters = (ISurfaceMeshParameters<V>)data.GetPropertyValue("MeshParameters");
        (item as SurfaceMaterial<V>).Wire = (CurveMaterial<V>)data.GetPropertyValue("Wire");
      }
      #endregion
    }
    #endregion
  }
}
