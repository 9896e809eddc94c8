/*
 * Contexts whose display name comes in several cultures. MultiCultureContext holds a required
 * multi-culture Name and reports its current-culture text. MultiCultureContextWithShortcut adds a
 * multi-culture shortcut shown in brackets after the name. Each type serializes its own field
 * after the base ones, and its Activator builds an empty instance and fills the fields in the same
 * order.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Contexts
{
  public class MultiCultureContext<T> : ContextBase<T>, ISerializable
  {
    /// <summary>
    /// The name goes through the property setter, so a null name is rejected at construction.
    /// </summary>
    public MultiCultureContext(T id, IMultiCulture<string> name)
      : base(id)
    {
      this.Name = name;
    }

    /// <summary>
    /// Leaves the name null until the Activator fills it.
    /// </summary>
    protected MultiCultureContext() { }

    public IMultiCulture<string> Name
    {
      get { return _name; }
      set { ValidationHelper.ValidateNonNullArgument(value, "Name"); _name = value; }
    }

    public override string ToString() { return ((IName)this).Name; }

    #region IValueSerializable Members

    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);
      data.Add(_name, "Name");
    }

    #endregion

    #region ContextBase Members

    protected override string GetName() { return Name.Current; }

    #endregion

    public class Activator : Id<T>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        return new MultiCultureContext<T>();
      }

      /// <summary>
      /// The name is assigned to the field directly, bypassing the setter's null check.
      /// </summary>
      public override void FillProperties(IDeserializationData data, object item)
      {
        base.FillProperties(data, item);
        MultiCultureContext<T> context = (MultiCultureContext<T>)item;
        context._name = data.GetPropertyValue("Name") as IMultiCulture<string>;
      }
    }

    #region Variables

    private IMultiCulture<string> _name = null;

    #endregion
  }

  public class MultiCultureContextWithShortcut<T> : MultiCultureContext<T>, IContextWithShortcut<T>
  {
    /// <summary>
    /// The shortcut has no setter and is assigned only here or by the Activator.
    /// </summary>
    public MultiCultureContextWithShortcut(T id, IMultiCulture<string> name, IMultiCulture<string> shortcut)
      : base(id, name)
    {
      _shortcut = shortcut;
    }

    protected MultiCultureContextWithShortcut() { }

    public IMultiCulture<string> Shortcut { get { return _shortcut; } }
    string IContextWithShortcut<T>.Shortcut { get { return Shortcut.Current; } }

    /// <summary>
    /// The shortcut part uses its current-culture text, and the output reads "name [shortcut]".
    /// </summary>
    public override string ToString()
    {
      IContextWithShortcut<T> context = this;
      return System.String.Format("{0} [{1}]", context.Name, context.Shortcut);
    }

    #region IValueSerializable Members

    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);
      data.Add(_shortcut, "Shortcut");
    }

    #endregion

    /// <summary>
    /// Declared new to hide the inherited Activator. It chains to the base Activator, so the id and
    /// name are filled before the shortcut.
    /// </summary>
    public new class Activator : MultiCultureContext<T>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        return new MultiCultureContextWithShortcut<T>();
      }

      public override void FillProperties(IDeserializationData data, object item)
      {
        base.FillProperties(data, item);
        MultiCultureContextWithShortcut<T> context = (MultiCultureContextWithShortcut<T>)item;
        context._shortcut = data.GetPropertyValue("Shortcut") as IMultiCulture<string>;
      }
    }

    #region Variables

    private IMultiCulture<string> _shortcut = null;

    #endregion
  }
}
