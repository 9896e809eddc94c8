/*
 * Base for containments whose ContainsValue check on a V value is handed to an inner
 * IContainment<V>. The inner containment is checked for null when set through the constructor or
 * the property, and it is registered for sub-change tracking. When cloning, it is cloned along
 * with its owner if it supports ICloneable. The nested Activator restores it from deserialized
 * data.
 */
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Containments
{
  public abstract class ContainmentWithContainment<T, V> : ValueContainment<T, V>, IContainmentWithContainment<T, V>
  {
    private IContainment<V> _containment;

    public ContainmentWithContainment(IContainment<V> containment)
    {
      ValidateContainment(containment);

      _containment = containment;
      RegisterSubChange(true, _containment, nameof(Containment));
    }

    /// <summary>
    /// Leaves the inner containment unset; the Activator assigns it later.
    /// </summary>
    protected ContainmentWithContainment() { }

    public IContainment<V> Containment
    {
      get { return _containment; }
      set
      {
        // The same reference returns early, so neither validation nor SetValue runs.
        if (_containment == value) { return; }
        ValidateContainment(value);
        SetValue(nameof(Containment), value, ref _containment, true);
      }
    }

    #region IXmlWritable Members

    public virtual void Serialize(ISerializationData data)
    {
      data.Add(_containment, nameof(Containment));
    }

    #endregion

    /// <summary>
    /// Virtual so derived types can add checks; this version only rejects null.
    /// </summary>
    protected virtual void ValidateContainment(IContainment<V> containment)
    {
      ValidationHelper.ValidateNonNullArgument(containment, nameof(Containment));
    }

    #region Containment Members

    protected override bool ContainsValue(V value) { return Containment.Contains(value); }

    #endregion

    #region  ValueContainment Members

    /// <summary>
    /// An ICloneable inner containment is cloned; otherwise the clone shares the same instance.
    /// Registration is repeated on the clone so that its own field is tracked.
    /// </summary>
    protected override object DoClone(object context)
    {
      ContainmentWithContainment<T, V> clone = base.DoClone(context) as ContainmentWithContainment<T, V>;

      if (_containment is System.ICloneable)
      {
        clone._containment = (_containment as System.ICloneable).Clone() as IContainment<V>;
      }
      else
      {
        clone._containment = _containment;
      }
      clone.RegisterSubChange(true, clone._containment, nameof(Containment));

      return clone;
    }

    #endregion

    public abstract class Activator : IObjectActivator
    {
      #region IObjectActivator Members

      public abstract object CreateObject(IDeserializationData data);

      public bool CanFillProperties { get { return true; } }

      public virtual void FillProperties(IDeserializationData data, object item)
      {
        ContainmentWithContainment<T, V> instance = item as ContainmentWithContainment<T, V>;
        
        // Sets the field directly, so ValidateContainment is not run here, and a value that is not
        // an IContainment<V> becomes null through the as cast.
        instance._containment = data.GetPropertyValue("Containment") as IContainment<V>;
        instance.RegisterSubChange(true, instance._containment, nameof(Containment));
      }

      #endregion
    }
  }
}
