/*
 * Concrete application version keyed by System.Version, with an Activator that rebuilds it from
 * deserialization data. Serialize writes entries named Version, DateTime and Changes, and
 * Activator.CreateObject reads those same three names, so the names must match on both sides.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace LorsaRa.Common
{
  public class ApplicationVersion : ApplicationVersionBase<Version>
  {
    public class Activator : IObjectActivator
    {
      #region IObjectActivator implementation

      /// <summary>
      /// CanFillProperties is false, so the whole object is built in CreateObject and
      /// FillProperties only throws.
      /// </summary>
      public bool CanFillProperties => false;

      public virtual object CreateObject(IDeserializationData data)
      {
        // DateTime is unboxed here, so a null value for that entry makes the cast throw.
        return new ApplicationVersion((Version)data.GetPropertyValue("Version"),
          (IEnumerable<IMultiCulture<string>>)data.GetPropertyValue("Changes"),
          (DateTime)data.GetPropertyValue("DateTime"));
      }

      public void FillProperties(IDeserializationData data, object item)
      {
        throw new NotSupportedException();
      }

      #endregion
    }

    #region ctor
    public ApplicationVersion(Version version, IEnumerable<IMultiCulture<string>> changes, DateTime dateOfPublication) 
      : base(version, changes, dateOfPublication)
    {
    }
    #endregion

    public override string ToString()
    {
      return Version.ToString();
    }

    #region ISerializable members

    public override void Serialize(ISerializationData data)
    {
      data.Add(Version, "Version", SerializationType.ValueType);
      data.AddValueType(DateOfPublication, "DateTime");
      data.AddArray(Changes, "Changes", false);
    }

    #endregion
  }
}
