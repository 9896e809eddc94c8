/*
 * Describes a factory mode as an Id plus a display name and an optional description, with two
 * predefined modes whose names are read from resources. Equality, inequality and hashing all use
 * Id alone.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using System;

namespace LorsaRa.Modelling.Scene.Factories
{
  public struct FactoryMode : IEquatable<FactoryMode>
  {
    public static readonly FactoryMode TwoCornersMode = new FactoryMode("TwoCorners", ResourceValue<String>.GetValue("FactoryTwoCorners"));
    public static readonly FactoryMode TwoEdgesMode = new FactoryMode("TwoEdges", ResourceValue<String>.GetValue("FactoryTwoEdges"));

    public FactoryMode(String id, String name, String description = null)
    {
      // A null or empty Id is rejected here, since every equality and hash member below depends on
      // Id.
      ValidationHelper.ValidateNonNullOrEmptyArgument(id, "id");

      this.Id = id;
      this.Name = name;
      this.Description = description;
    }

    public String Id { get; private set; }
    public String Name { get; private set; }
    public String Description { get; private set; }

    /// <summary>
    /// Only Id is compared, so two modes with the same Id but different Name or Description are
    /// equal.
    /// </summary>
    public static Boolean operator ==(FactoryMode a, FactoryMode b)
    {
      return a.Id == b.Id;
    }

    public static Boolean operator !=(FactoryMode a, FactoryMode b)
    {
      return a.Id != b.Id;
    }

    public override bool Equals(Object obj)
    {
      if (!(obj is FactoryMode)) return false;
      return this.Id == ((FactoryMode)obj).Id;
    }

    public bool Equals(FactoryMode other)
    {
      return this.Id == other.Id;
    }

    public override int GetHashCode()
    {
      return this.Id.GetHashCode();
    }
  }
}
