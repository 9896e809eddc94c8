using System;
using System.Collections.Generic;
using LorsaRa.Common.XML;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Dimensions
{
  /// <summary>Position indicator for one dimensional dimension.</summary>
  public class Dimension1Position<V> : ICloneable, ISerializable
    where V: struct, IVector<V, double>
  {

    #region init
    /// <summary>Initializes a new instance of the <see cref="Dimension1Position{V}"/> class.</summary>
    /// <param name="targetPoint">The target point.</param>
    /// <param name="outgoingDicetions">The outgoing dicetions.</param>
    public Dimension1Position(V targetPoint, V[] outgoingDicetions)
    {
      _targetPoint = targetPoint;
      // Copies the given array into a new list, so later changes to the caller's array do not
      // reach this instance.
      _outgoingDirections = new List<V>(outgoingDicetions);
    }

    /// <summary>Initializes a new instance of the <see cref="Dimension1Position{V}"/> class.</summary>
    /// <param name="targetPoint">The target point.</param>
    /// <param name="outgoingDicetion">The outgoing dicetion.</param>
    public Dimension1Position(V targetPoint, V outgoingDicetion)
    {
      _targetPoint = targetPoint;
      // Holds exactly one leader direction.
      _outgoingDirections = new List<V>(1) { outgoingDicetion };
    }

    /// <summary>Initializes a new instance of the <see cref="Dimension1Position{V}" /> class.
    /// It is suitable to be used when you don't want any leader arrows.</summary>
    /// <param name="targetPoint">The target point.</param>
    public Dimension1Position(V targetPoint)
    {
      _targetPoint = targetPoint;
      // An empty direction list means no leader arrows.
      _outgoingDirections = new List<V>();
    }

    #endregion

    #region public properties
    /// <summary>Gets the target point.</summary>
    /// <value>The target point.</value>
    public V TargetPoint
    {
      get { return _targetPoint; }
    }

    /// <summary>Gets the outgoing directions.</summary>
    /// <value>The outgoing directions.</value>
    public IList<V> OutgoingDirections
    {
      get { return _outgoingDirections; }
    }

    #endregion

    #region public methods

    /// <summary>
    /// The target point is moved as a point, but outgoing directions go through TransformVectors.
    /// Directions are vectors, so they are not meant to follow the point-style transform.
    /// </summary>
    public void Transform(ITransformation<V, double> transformation)
    {
      // Passed by ref so the struct field itself is updated, not a copy of it.
      transformation.TransformPoint(ref _targetPoint);
      _outgoingDirections.TransformVectors(transformation);
    }

    /// <summary>Returns a copy of this instance</summary>
    public object Clone()
    {
      // MemberwiseClone copies the target point by value because V is a struct, but it copies only
      // the reference to the direction list.
      var result = MemberwiseClone() as Dimension1Position<V>;
      // A new list is needed so the clone and the original do not share directions. The V elements
      // are structs and are copied with it.
      result._outgoingDirections = new List<V>(_outgoingDirections);
      return result;
    }

    /// <summary>Serializes the data.</summary>
    /// <param name="data">The data.</param>
    public void Serialize(ISerializationData data)
    {
      // The keys "OutgoingDirections" and "TargetPoint" must match the names the Activator reads.
      data.AddArray(_outgoingDirections, "OutgoingDirections", true, SerializationType.ReferenceType);
      data.AddValueType(_targetPoint, "TargetPoint");      
    }
    #endregion

    #region private fields

    private IList<V> _outgoingDirections;
    private V _targetPoint;

    #endregion

    #region helper classes
    /// <summary>Basic activator for <see cref="Dimension1Position{V}"/>.</summary>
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
        // Only the target point is needed to construct the object; directions are added later in
        // FillProperties. The cast requires that the stored value is a boxed V.
        return new Dimension1Position<V>((V) data.GetPropertyValue("TargetPoint"));
      }

      /// <summary>Fills the properties of <paramref name="item">newly created instance</paramref> of 
      /// type <typeparamref name="T"/> with the <paramref name="data"/>.</summary>
      /// <param name="data">The data.</param>
      /// <param name="item">Newly created instance of type <typeparamref name="T"/>
      /// constructed (but not filled) with the <paramref name="data"/>.</param>
      public void FillProperties(IDeserializationData data, object item)
      {
        // A missing or mistyped value becomes null through the as-cast and is ignored, leaving the
        // empty list from the constructor.
        var dirs = data.GetPropertyValue("OutgoingDirections") as IEnumerable<V>;
        if (!dirs.IsNullOrEmpty())
          (item as Dimension1Position<V>).OutgoingDirections.Add(dirs);
      }
    }
    #endregion

  }
}
