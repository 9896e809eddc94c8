using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.XML;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Dimensions
{
  /// <summary>One position (that can specify outgoing leaders too).</summary>
  public class Dimension2Position<V> : ICloneable, ISerializable
    where V: struct, IVector<V, double>
  {
    #region init
    /// <summary>Initializes a new instance of the <see cref="Dimension2Position{V}"/> class.</summary>
    /// <param name="a">The position of first point.</param>
    /// <param name="b">The position of second point.</param>
    public Dimension2Position(V a, V b)
    {
      // Creates a position with no leader directions; the list starts empty, not null.
      _pointA = a;
      _pointB = b;
      _outgoingDirections = new List<V>();
    }

    /// <summary>Initializes a new instance of the <see cref="Dimension2Position{V}"/> class.</summary>
    /// <param name="a">The position of first point.</param>
    /// <param name="b">The position of second point.</param>
    /// <param name="outgoingDicetion">The outgoing dicetion.</param>
    public Dimension2Position(V a, V b, V outgoingDicetion)
    {
      _pointA = a;
      _pointB = b;
      // Each fixed-count constructor sizes its list to the exact number of directions it stores.
      _outgoingDirections = new List<V>(1) {outgoingDicetion};
    }

    /// <summary>Initializes a new instance of the <see cref="Dimension2Position{V}"/> class.</summary>
    /// <param name="a">The position of first point.</param>
    /// <param name="b">The position of second point.</param>
    /// <param name="outgoingDicetion">The outgoing dicetion.</param>
    /// <param name="outgoingDicetion2">The outgoing dicetion 2.</param>
    public Dimension2Position(V a, V b, V outgoingDicetion, V outgoingDicetion2)
    {
      _pointA = a;
      _pointB = b;
      _outgoingDirections = new List<V>(2) {outgoingDicetion, outgoingDicetion2};
    }

    /// <summary>Initializes a new instance of the <see cref="Dimension2Position{V}"/> class.</summary>
    /// <param name="a">The position of first point.</param>
    /// <param name="b">The position of second point.</param>
    /// <param name="outgoingDicetion">The outgoing dicetion.</param>
    /// <param name="outgoingDicetion2">The outgoing dicetion 2.</param>
    /// <param name="outgoingDicetion3">The outgoing dicetion 3.</param>
    public Dimension2Position(V a, V b, V outgoingDicetion, V outgoingDicetion2, V outgoingDicetion3)
    {
      _pointA = a;
      _pointB = b;
      _outgoingDirections = new List<V>(3) { outgoingDicetion, outgoingDicetion2, outgoingDicetion3 };
    }

    /// <summary>Initializes a new instance of the <see cref="Dimension2Position{V}"/> class.</summary>
    /// <param name="a">The position of first point.</param>
    /// <param name="b">The position of second point.</param>
    /// <param name="outgoingDicetion">The outgoing dicetion.</param>
    /// <param name="outgoingDicetion2">The outgoing dicetion 2.</param>
    /// <param name="outgoingDicetion3">The outgoing dicetion 3.</param>
    /// <param name="outgoingDicetion4">The outgoing dicetion 4.</param>
    public Dimension2Position(V a, V b, V outgoingDicetion, V outgoingDicetion2, V outgoingDicetion3,
      V outgoingDicetion4)
    {
      _pointA = a;
      _pointB = b;
      _outgoingDirections = new List<V>( 4 ) { outgoingDicetion, outgoingDicetion2, outgoingDicetion3, outgoingDicetion4 };
    }

    /// <summary>Initializes a new instance of the <see cref="Dimension2Position{V}"/> class.</summary>
    /// <param name="a">The position of first point.</param>
    /// <param name="b">The position of second point.</param>
    /// <param name="outgoingDicetions">The outgoing dicetions.</param>
    public Dimension2Position(V a, V b, V[] outgoingDicetions)
    {
      _pointA = a;
      _pointB = b;
      // ToList copies the array, so the caller's array is not shared. A null array throws here.
      _outgoingDirections = outgoingDicetions.ToList();
    }
    #endregion

    #region public properties
    /// <summary>Gets the point A.</summary>
    /// <value>The point A.</value>
    public V PointA
    {
      get { return _pointA; }
    }

    /// <summary>Gets the point B.</summary>
    /// <value>The point B.</value>
    public V PointB
    {
      get { return _pointB; }
    }

    /// <summary>Gets the outgoing directions.</summary>
    /// <value>The outgoing directions.</value>
    public List<V> OutgoingDirections
    {
      get { return _outgoingDirections; }
    }

    #endregion

    #region public methods
    /// <summary>Transforms both points and the outgoing directions.</summary>
    /// <param name="transformation">The transformation.</param>
    public void Transform(ITransformation<V, double> transformation)
    {
      // Both endpoints are moved as points. Each is passed by ref so the struct fields themselves
      // change.
      transformation.TransformPoint(ref _pointA);
      transformation.TransformPoint(ref _pointB);
      // Leader directions are vectors and go through TransformVectors rather than TransformPoint.
      _outgoingDirections.TransformVectors(transformation);
    }

    /// <summary>Returns a copy of this instance</summary>
    public object Clone()
    {
      // The memberwise copy carries both points by value but still shares the direction list with
      // the original.
      var result = MemberwiseClone() as Dimension2Position<V>;
      // A new list separates the clone's leader directions from the original's.
      result._outgoingDirections = new List<V>(_outgoingDirections);
      return result;
    }

    /// <summary>Serializes the data.</summary>
    /// <param name="data">The data.</param>
    public virtual void Serialize(ISerializationData data)
    {
      // The keys "OutgoingDirections", "PointA" and "PointB" must stay in step with the Activator.
      // This method is virtual, so a subclass that overrides it should still write these keys.
      data.AddArray(_outgoingDirections, "OutgoingDirections", true, SerializationType.ReferenceType);
      data.AddValueType(_pointA, "PointA");
      data.AddValueType(_pointB, "PointB");
    }
    #endregion

    #region private fields

    private List<V> _outgoingDirections;
    private V _pointA;
    private V _pointB;

    #endregion

    #region helper classes
    /// <summary>Basic activator for <see cref="Dimension2Position{V}"/>.</summary>
    public class Activator : IObjectActivator
    {
      /// <summary>Gets a value indicating whether this instance can fill properties. Typically <c>true</c>.</summary>
      /// <value><c>true</c> if this instance can fill properties; otherwise, <c>false</c>.</value>
      public bool CanFillProperties
      {
        get { return true; }
      }

      /// <summary>Creates an object based on the already deserialized values of deserialization
      /// <paramref name="data">data</paramref>.</summary>
      /// <param name="data">The data.</param>
      /// <returns>Item of type <typeparamref name="T"/> constructed from <paramref name="data">deserialization data</paramref>.</returns>
      public object CreateObject(IDeserializationData data)
      {
        // Both points must be present as boxed V values, or the unboxing cast throws. Directions
        // are restored later in FillProperties.
        return new Dimension2Position<V>((V)data.GetPropertyValue("PointA"), (V)data.GetPropertyValue("PointB"));
      }

      /// <summary>Fills the properties of <paramref name="item">newly created instance</paramref> of 
      /// type <typeparamref name="T"/> with the <paramref name="data"/>.</summary>
      /// <param name="data">The data.</param>
      /// <param name="item">Newly created instance of type <typeparamref name="T"/>
      /// constructed (but not filled) with the <paramref name="data"/>.</param>
      public void FillProperties(IDeserializationData data, object item)
      {
        // If no directions were stored, or they are of another type, the list stays empty.
        var dirs = data.GetPropertyValue("OutgoingDirections") as IEnumerable<V>;
        if (!dirs.IsNullOrEmpty())
          (item as Dimension2Position<V>).OutgoingDirections.Add(dirs);
      }
    }
    #endregion

  }
}
