/*
 * Base for modelling geometries that wrap a mathematical geometry T over vector type V and add
 * change notification, snap points and serialization. Snap points are built once on first access
 * by the derived DoCreateSnapPoints and cached. Whenever a property change is reported under a
 * name that the derived DidMeshChanged accepts, the cache is cleared and MeshChanged is raised.
 * Serialize stores only MathGeometry, which each derived Activator reads back.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.Geometry
{
  public abstract class Geometry<T, V> : NotifyPropertyChange, IGeometry<V> where T : Math.LinearAlgebra.Geometry.IGeometry<V> where V : struct, IVector<V,double>
  {
    public abstract class Activator : IObjectActivator
    {
      public bool CanFillProperties
      {
        get {return true;}
      }

      public abstract object CreateObject(IDeserializationData data);

      public virtual void FillProperties(IDeserializationData data, object item)
      {}

      protected Activator()
      {}
    }

    protected Geometry(T geometry)
    {
      ValidationHelper.ValidateNonNullArgument(geometry, "geometry");
      MathGeometry = geometry;
    }

    public override string ToString()
    {
      return MathGeometry.ToString();
    }

    public event EventHandler MeshChanged;

    public bool IsTransformable
    {
      get {return MathGeometry.IsTransformable;}
    }

    public IEnumerable<Tuple<V,SnapPointType>> SnapPoints
    {
      get
      {
        // Lazily builds the list on first access; the list is reused until InvalidateSnapPoints
        // sets the field back to null.
        if (_snapPoints == null)
        {
          _snapPoints = new List<Tuple<V,SnapPointType>>();
          DoCreateSnapPoints(_snapPoints);
        }
        return _snapPoints;
      }
    }

    public virtual Tuple<bool, SnapPoint<V>> GetSnapPoint(ISnapParameters<V> snapParameters)
    {
      return Helper.GetSnapPoint(SnapPoints, snapParameters);
    }

    /// <summary>
    /// Set once by the constructor after a non-null check; derived classes read and mutate it but
    /// do not replace it.
    /// </summary>
    protected T MathGeometry;

    private IList<Tuple<V,SnapPointType>> _snapPoints;

    protected abstract void DoCreateSnapPoints(IList<Tuple<V,SnapPointType>> snapPoints);

    protected void OnMeshChanged()
    {
      if (MeshChanged != null) MeshChanged(this,EventArgs.Empty);
    }

    protected void InvalidateSnapPoints()
    {
      _snapPoints = null;
    }

    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName,newValue,oldValue);

      // The cache is cleared before MeshChanged is raised, so handlers that read SnapPoints get a
      // rebuilt list rather than stale points.
      if (DidMeshChanged(propertyName))
      {
        InvalidateSnapPoints();
        OnMeshChanged();
      }
    }

    protected abstract bool DidMeshChanged(string propertyName);

    public virtual IEnumerable<IProperty> AvailableProperties
    {
      // Yields nothing; derived classes append their own descriptors to this empty sequence.
      get {yield break;}
    }

    /// <summary>
    /// Only the wrapped geometry is written, under the name "MathGeometry", which the Activator
    /// subclasses read back in CreateObject.
    /// </summary>
    public virtual void Serialize(ISerializationData data)
    {
      data.Add(MathGeometry,"MathGeometry",SerializationType.Object);
    }
  }
}
