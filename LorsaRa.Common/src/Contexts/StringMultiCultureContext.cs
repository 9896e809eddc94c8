/*
 * A string-keyed multi-culture context whose null or empty id falls back to the invariant name.
 */
using LorsaRa.Common.Collections;
using System;

namespace LorsaRa.Common.Contexts
{
  public class StringMultiCultureContext : MultiCultureContext<string>
  {
    /// <summary>
    /// name is dereferenced only when id is empty, so in that case a null name fails here rather
    /// than in the Name setter.
    /// </summary>
    public StringMultiCultureContext(string id, IMultiCulture<string> name)
      : base(String.IsNullOrEmpty(id) ? name.Invariant : id, name)
    {

    }

    public StringMultiCultureContext(IMultiCulture<string> name)
      : this(null, name)
    {

    }

    protected override void Validate(string id)
    {
      ValidationHelper.ValidateNonNullOrEmptyArgument(id, "id");
    }
  }
}
