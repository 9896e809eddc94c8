using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Dimensions
{
  /// <summary>Base class for all dimension data</summary>
  public abstract class DimensionData<V> : IDimensionData<V>
    where V : struct, IVector<V, double>
  {
    #region public properties
    /// <summary>Gets or sets the value.</summary>
    /// <value>The value.</value>
    public string Value
    {
      // Value is the dimension's label text, and ToString returns it unchanged, including null.
      get { return _value; }
      set { _value = value; }
    }

    /// <summary>Gets or sets the tag.</summary>
    /// <value>The tag.</value>
    public object Tag
    {
      get { return _tag; }
      set { _tag = value; }
    }

    #endregion

    #region public methods
    /// <summary>
    /// Each subclass moves its own stored points and directions.
    /// </summary>
    public abstract void Transform(ITransformation<V, double> transformation);

    /// <summary>Creates a new object that is a copy of the current instance.</summary>
    /// <returns>A new object that is a copy of this instance.</returns>
    public virtual object Clone()
    {
      // A shallow copy: Value and Tag are shared with the copy. Subclasses replace their own lists
      // after calling this.
      return MemberwiseClone();
    }

    /// <summary>Serializes the data.</summary>
    /// <param name="data">The data.</param>
    public virtual void Serialize(ISerializationData data)
    {
      // Value and Tag are written under the keys "Value" and "Tag", which FillProperties reads
      // back.
      data.AddReferenceType(_value, "Value");
      data.Add(_tag, "Tag", SerializationType.ReferenceType);
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // Returns the label as is, so the result can be null.
      return _value;
    }
    #endregion

    #region helper classes

    /// <summary>Basic activator for <see cref="DimensionData{V}"/>.</summary>
    public abstract class Activator : IObjectActivator
    {
      /// <summary>Creates the object.</summary>
      /// <param name="data">The data.</param>
      /// <returns>Deserialized BasicDimensionData.</returns>
      public abstract object CreateObject(IDeserializationData data);

      /// <summary>Gets a value indicating whether this instance can fill properties. Typically <c>true</c>.</summary>
      /// <value><c>true</c> if this instance can fill properties; otherwise, <c>false</c>.</value>
      public bool CanFillProperties
      {
        // Always true, so the deserializer calls FillProperties after CreateObject.
        get { return true; }
      }

      /// <summary>Fills the properties of <paramref name="item">newly created instance</paramref> of 
      /// type <typeparamref name="T"/> with the <paramref name="data"/>.</summary>
      /// <param name="data">The data.</param>
      /// <param name="item">Newly created instance of type <typeparamref name="T"/>
      /// constructed (but not filled) with the <paramref name="data"/>.</param>
      public virtual void FillProperties(IDeserializationData data, object item)
      {
        (item as DimensionData<V>).Value = data.GetPropertyValue("Value") as string;
        (item as DimensionData<V>).Tag = data.GetPropertyValue("Tag");
      }
    }
    #endregion

    #region private fields

    /// <summary>
    /// Both fields default to null until set or restored by deserialization.
    /// </summary>
    private string _value;
    private object _tag;
    #endregion

  }
}
