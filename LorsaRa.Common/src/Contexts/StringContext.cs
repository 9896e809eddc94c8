/*
 * A string-keyed context whose id falls back to the name when null or empty, so
 * StringContext("Fuel") gets the id "Fuel"; Validate rejects empty ids.
 */
using System;

namespace LorsaRa.Common.Contexts
{
  public class StringContext : Context<string>
  {
    public StringContext(string id, string name)
      : base(String.IsNullOrEmpty(id) ? name : id, name)
    {

    }

    public StringContext(string name)
      : this(null, name)
    {

    }

    protected override void Validate(string id)
    {
      ValidationHelper.ValidateNonNullOrEmptyArgument(id, "id");
    }
  }
}
