using System.Collections.Generic;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.Collections;

namespace LorsaRa.Modelling.Dimensions
{
  /// <summary>One dimensional dimension data.</summary>
  public class Dimension1Data<V> : DimensionData<V>
    where V : struct, IVector<V, double>
  {

    #region init

    /// <summary>Initializes a new instance of the <see cref="Dimension1Data{V}"/> class.</summary>
    public Dimension1Data()
    {
      // The list is created here so Positions is never null on a new instance, and the activator
      // can add to it directly.
      _positions = new List<Dimension1Position<V>>();
    }

    #endregion

    #region public properties

    /// <summary>Gets the positions.</summary>
    /// <value>The positions.</value>
    public List<Dimension1Position<V>> Positions
    {
      get { return _positions; }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Transforms every position in place, in list order. An empty list leaves the data unchanged.
    /// </summary>
    public override void Transform(ITransformation<V, double> transformation)
    {
      foreach (Dimension1Position<V> p in Positions)
        p.Transform(transformation);
    }

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns>
    /// A new object that is a copy of this instance.
    /// </returns>
    public override object Clone()
    {
      // The base Clone is a memberwise copy, so at this point result shares _positions with this
      // instance.
      Dimension1Data<V> result = base.Clone() as Dimension1Data<V>;
      // Gives the clone its own list so later changes to one list do not show up in the other.
      result._positions = new List<Dimension1Position<V>>(_positions.Count);
      _positions.CopyTo(result._positions, true);
      return result;
    }

    /// <summary>Serializes the data.</summary>
    /// <param name="data">The data.</param>
    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);
      // Positions are written under the key "Positions", which the activator reads back by the
      // same name.
      data.AddArray(_positions, "Positions", true, SerializationType.ReferenceType);
    }
    #endregion

    #region private fields

    private List<Dimension1Position<V>> _positions;

    #endregion

    #region helper classes

    /// <summary>Basic activator for <see cref="Dimension1Data{V}"/>.</summary>
    public new class Activator : DimensionData<V>.Activator
    {
      /// <summary>Creates the object.</summary>
      /// <param name="data">The data.</param>
      /// <returns>Deserialized BasicDimensionData.</returns>
      public override object CreateObject(IDeserializationData data)
      {
        return new Dimension1Data<V>();
      }

      public override void FillProperties(IDeserializationData data, object item)
      {
        base.FillProperties(data, item);

        // The stored value is read as a sequence. If it is missing or of another type, the cast
        // yields null and nothing is added.
        var dirs = data.GetPropertyValue("Positions") as IEnumerable<Dimension1Position<V>>;
        // The data is filled after CreateObject, so Positions already exists as an empty list to
        // add into.
        if (!dirs.IsNullOrEmpty())
          (item as Dimension1Data<V>).Positions.Add(dirs);
      }
    }

    #endregion

  }
}
