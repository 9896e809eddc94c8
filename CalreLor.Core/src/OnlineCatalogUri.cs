/*
 * Wraps a catalog Uri in a UriContainer whose BaseUri is one fixed address. Equality compares the
 * wrapped Uri values, and the nested Activator rebuilds an instance from its stored "Uri"
 * property.
 */
using System;

using LorsaRa.Common;
using LorsaRa.Common.XML;

namespace CalreLor.Core
{
  public sealed class OnlineCatalogUri : UriContainer
  {
    public OnlineCatalogUri(Uri uri)
      : base(uri)
    {
    }

    public override Uri BaseUri
    {
      get { return _baseUri; }
    }

    public override bool Equals(object obj)
    {
      OnlineCatalogUri ocu = obj as OnlineCatalogUri;
      if (ocu == null)
      {
        return false;
      }
      return (this.Uri == ocu.Uri);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    #region inner classes

    public new class Activator : UriContainer.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        return new OnlineCatalogUri(data.GetPropertyValue<Uri>("Uri"));
      }
    }

    #endregion

    #region fields

    /// <summary>
    /// Static, so every instance reports the same base.
    /// </summary>
    static private Uri _baseUri = new Uri("https://image.catalog.example");

    #endregion
  }
}
