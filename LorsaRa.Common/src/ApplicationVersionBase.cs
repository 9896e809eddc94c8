/*
 * Immutable base for an application version record: a version value of type T, a publication date
 * and a non-empty list of multi-language change notes. The three static read-only property
 * descriptors expose these members, with resource-keyed display names, to the PropertyDefinitions
 * helpers. Derived types supply the serialization format.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace LorsaRa.Common
{
  public abstract class ApplicationVersionBase<T> : ISerializable
  {
    public static readonly IProperty VersionProperty = PropertyDefinitions.Helper.PropertyOfReadOnly<ApplicationVersionBase<T>>(nameof(Version),
      new ResourceValue<string>("Version"), null);

    public static readonly IProperty DateOfPublicationProperty = PropertyDefinitions.Helper.PropertyOfReadOnly<ApplicationVersionBase<T>>(
      nameof(DateOfPublication), new ResourceValue<string>("DateOfPublication"), null);

    public static readonly IProperty ChangesProperty = PropertyDefinitions.Helper.PropertyOfReadOnly<ApplicationVersionBase<T>>(
      nameof(Changes), new ResourceValue<string>("ApplicationVersionChanges"), null);

    #region ctor
    /// <summary>
    /// Rejects a null version and a null or empty change list, but does not check the date. The
    /// changes sequence is stored as the reference passed in.
    /// </summary>
    public ApplicationVersionBase(T version, IEnumerable<IMultiCulture<string>> changes, DateTime dateOfPublication)
    {
      ValidationHelper.ValidateNonNullArgument(version, nameof(version));
      ValidationHelper.ValidateNonNullOrEmptyArgument(changes, nameof(Changes));
      _version = version;
      _changes = changes;
      _dateOfPublication = dateOfPublication;
    }
    #endregion

    #region Private fields
    private T _version;
    private IEnumerable<IMultiCulture<string>> _changes;
    private DateTime _dateOfPublication;
    #endregion

    #region Public properties
    public T Version => _version;
    public DateTime DateOfPublication => _dateOfPublication;
    public IEnumerable<IMultiCulture<string>> Changes => _changes;
    #endregion

    #region ISerializable members
    public abstract void Serialize(ISerializationData data);
    #endregion

    /// <summary>
    /// Uses T's own ToString; the constructor guarantees that Version is not null.
    /// </summary>
    public override string ToString()
    {
      return Version.ToString();
    }
  }
}
