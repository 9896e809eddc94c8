using System.Collections.Generic;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.Collections;

namespace LorsaRa.Modelling.Dimensions
{
  /// <summary>Data for the basic dimension that measures 2D distance between two points.</summary>
  public class Dimension2Data<V> : DimensionData<V>, IDimension2Data<V>
    where V : struct, IVector<V, double>
  {
    /// <summary>Initializes a new instance of the <see cref="Dimension2Data{V}"/> class.</summary>
    public Dimension2Data()
    {
      // Starts with an empty list so Positions is never null, and deserialization can append to
      // it.
      Positions = new List<Dimension2Position<V>>();
    }

    /// <summary>Initializes a new instance of the <see cref="Dimension2Data{V}"/> class.</summary>
    /// <param name="position">The position.</param>
    public Dimension2Data(Dimension2Position<V> position)
    {
      // Capacity 1 matches the single position added next.
      Positions = new List<Dimension2Position<V>>(1);
      Positions.Add(position);
    }

    /// <summary>Gets the positions.</summary>
    public List<Dimension2Position<V>> Positions { get; private set; }

    IEnumerable<Dimension2Position<V>> IDimension2Data<V>.Positions => Positions;


    /// <summary>
    /// Moves each position's points and leader directions in place. An empty list is a no-op.
    /// </summary>
    public override void Transform(ITransformation<V, double> transformation)
    {
      foreach (Dimension2Position<V> p in Positions)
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
      // The base memberwise copy shares the Positions list with this instance until it is replaced
      // below.
      Dimension2Data<V> result = base.Clone() as Dimension2Data<V>;
      // A fresh list sized to the source gives the clone its own collection, separate from this
      // one.
      result.Positions = new List<Dimension2Position<V>>(Positions.Count);
      Positions.CopyTo(result.Positions, true);
      return result;
    }

    /// <summary>Serializes the data.</summary>
    /// <param name="data">The data.</param>
    public override void Serialize(ISerializationData data)
    {
      base.Serialize(data);
      // Written under "Positions", the same key the Activator reads.
      data.AddArray(Positions, "Positions", false ,SerializationType.ReferenceType);
    }

    /// <summary>Basic activator for <see cref="Dimension2Data{V}"/>.</summary>
    public new class Activator : DimensionData<V>.Activator
    {
      /// <summary>Creates the object.</summary>
      /// <param name="data">The data.</param>
      /// <returns>Deserialized BasicDimensionData.</returns>
      public override object CreateObject(IDeserializationData data)
      {
        return new Dimension2Data<V>();
      }

      /// <summary>
      /// The base call restores Value and Tag first. Positions are then appended to the empty list
      /// created by CreateObject.
      /// </summary>
      public override void FillProperties(IDeserializationData data, object item)
      {
        base.FillProperties(data, item);

        // A missing or wrongly typed value yields null through the as-cast, and no positions are
        // added.
        var dirs = data.GetPropertyValue("Positions") as IEnumerable<Dimension2Position<V>>;
        if (!dirs.IsNullOrEmpty())
          (item as Dimension2Data<V>).Positions.Add(dirs);
      }
    }
  }
}
