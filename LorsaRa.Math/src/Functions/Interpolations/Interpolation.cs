/*
 * Keeps a point list for a one-dimensional interpolation and makes sure subclasses work only on
 * prepared data. Any change reported by the points, any invalidation call or any cloning clears
 * the prepared flag. Evaluation first calls Prepare, which orders the points and runs the
 * subclass's DoPrepare only when the point count is valid. Invert builds its result with DoInvert
 * and caches it, and the cache is dropped whenever preparation is invalidated. Serialization and
 * the nested Activator write and restore the raw fields.
 */
#region using

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

#endregion

namespace LorsaRa.Math.Functions.Interpolations
{
  public abstract class Interpolation :
    Function1<double, double>,
    IInvertibleFunction1<double, double>,
    IHaveAvailableProperties,
    ISerializable
  {
    public static readonly IProperty PointsProperty = Common.PropertyDefinitions.Helper.PropertyOf<Interpolation>(
      "Points", false, true, new ResourceValue<string>("Points"));
    
    public static readonly IProperty AllowExtrapolationProperty = Common.PropertyDefinitions.Helper.PropertyOf<Interpolation>(
      "AllowExtrapolation", true, false, new ResourceValue<string>("AllowExtrapolation"));
    
    protected Interpolation(params Vector2[] points)
      : this((IList<Vector2>)points)
    {
    }

    protected Interpolation(IList<Vector2> points)
    {
      // A Points instance passed in is used as it is, so the caller and this interpolation share
      // one collection and its changes reach OnPointsPropertyChanged; any other list is wrapped in
      // a new Points.
      if (points is Points)
      {
        Points = points as Points;
        Points.Order(true);
      }
      else
      {
        Points = new Points(true, points, false);
      }
    }

    private bool _isPrepared;

    private Points _points;

    private bool _allowExtrapolation = true;

    public Points Points
    {
      get { return _points; }
      private set
      {
        // Skipping the same reference keeps the handler from being subscribed twice; the old list
        // is unsubscribed so its later changes no longer invalidate this instance.
        if (ReferenceEquals(value, _points))
        {
          return;
        }

        if (_points != null)
        {
          _points.PropertyChanged -= OnPointsPropertyChanged;
        }

        _points = value;

        _points.PropertyChanged += OnPointsPropertyChanged;
      }
    }
    
    public bool IsPrepared
    {
      // Both conditions must hold, so the getter reads false once the points are no longer
      // ordered, even while the stored flag is still true.
      get { return Points.IsOrdered && _isPrepared; }
      protected set
      {
        // A cached inversion belongs to the old points or settings, so it is dropped whenever
        // preparation is invalidated, even when the flag was already unset.
        if (!value)
        {
          // Invalidate inversion
          _inversion = null;
        }

        if (_isPrepared == value)
        {
          return;
        }

        _isPrepared = value;

        OnPropertyChanged("IsPrepared", _isPrepared, ! _isPrepared);
      }
    }

    public bool HasEnoughPoints
    {
      // For example, with a ValidPointCount that starts at 3, two points give false, which leaves
      // the instance unprepared and the domain null.
      get { return ValidPointCount.Contains(Points.Count); }
    }

    public abstract Interval<int> ValidPointCount
    {
      get;
    }

    public bool AllowExtrapolation
    {
      get { return _allowExtrapolation; }
      set
      {
        if (_allowExtrapolation == value)
        {
          return;
        }

        _allowExtrapolation = value;
        // The domain is rebuilt at once because CreateDomain1 clips it according to this flag.
        RecreateDomain(true);

        OnPropertyChanged("AllowExtrapolation");
      }
    }

    /// <inheritdoc />
    public IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        yield return AllowExtrapolationProperty;
        yield return PointsProperty;
      }
    }

    public void Prepare()
    {
      if (IsPrepared)
      {
        // Nothing to do here.
        return;
      }

      // The getter can read false while the stored flag is still true, when the points became
      // unordered; this resets the flag and drops a stale cached inversion before the points are
      // reordered.
      IsPrepared = false;

      Points.Order(true);
     
      // With too few points DoPrepare is skipped and the instance stays unprepared, yet DoEvaluate
      // still goes on to call DoEvaluateInterpolation.
      if (HasEnoughPoints)
      {
        DoPrepare();
        IsPrepared = true;
      }
    }

    protected abstract void DoPrepare();

    protected abstract double DoEvaluateInterpolation(double parameter);

    /// <inheritdoc />
    protected sealed override double DoEvaluate(double parameter)
    {
      // Trigger segment recalculation if necessary.
      Prepare();

      // Sub-class evaluation
      return DoEvaluateInterpolation(parameter);
    }

    private Interpolation _inversion;
    
    public Interpolation Invert()
    {
      // The cache is cleared only through the IsPrepared setter, so the same inverted instance is
      // returned until the points or settings change.
      if (_inversion == null)
      {
        _inversion = DoInvert();

        /*
         * Otherwise GetLength will fail directly after calling this method, as it depends on 
         * some lazy calculations.
         */
        _inversion.Prepare();
      }

      return _inversion;
    }

    /// <summary>
    /// Invalidates IsPrepared. Use this method, when a property
    /// in a list in the class (there should be only one)
    /// is changed, or a member was changed by reference.
    /// </summary>
    public void InvalidateIsPrepared()
    {
      IsPrepared = false;
    }


    /// <summary>
    /// Both explicit interface forms return the same cached inversion.
    /// </summary>
    IFunction1<double, double> IInvertibleFunction1<double, double>.Invert()
    {
      return Invert();
    }

    IFunction<double, double> IInvertibleFunction<double, double>.Invert()
    {
      return Invert();
    }

    #region Serialization

    /// <summary>
    /// Serializes this <see cref="Interpolation"/> instance to the given XML element.
    /// </summary>
    /// <param name="data">Serialization data.</param>
    public virtual void Serialize(ISerializationData data)
    {
      data.AddValueType(_isPrepared, "IsPrepared");
      data.AddArray(_points, "Points", true, SerializationType.Unknown);
      data.AddValueType(_allowExtrapolation, "AllowExtrapolation");
    }

    /// <summary>
    /// Provides a way to re-create instances of <see cref="Interpolation"/> objects from
    /// deserialized data.
    /// </summary>
    public abstract class Activator : IObjectActivator
    {
      /// <inheritdoc />
      public abstract object CreateObject(IDeserializationData data);

      /// <inheritdoc />
      public bool CanFillProperties
      {
        get { return true; }
      }

      /// <inheritdoc />
      public virtual void FillProperties(IDeserializationData data, object item)
      {
        Interpolation i = (Interpolation)item;

        Vector2[] ar = data.GetPropertyValue("Points") as Vector2[];

        if (ar != null)
        {
          // This goes through the private setter so the new list gets the change handler; the
          // other two fields are written directly and raise no notifications.
          i.Points = new Points(false, ar.ToList(), true);
        }

        i._allowExtrapolation = (bool)data.GetPropertyValue("AllowExtrapolation");

        i._isPrepared = (bool)data.GetPropertyValue("IsPrepared");
      }
    }

    #endregion

    /// <inheritdoc />
    protected override LorsaRa.Common.Containments.IContainment<double> CreateDomain1()
    {
      IContainment<double> ret;

      // Without a valid point count there is no domain at all, not an empty one.
      if (! HasEnoughPoints)
      {
        ret = null;
      }
      else
      {
        ret = base.CreateDomain1();
        Interval<double> i = ret as Interval<double>;

        // When extrapolation is off, the base domain is narrowed to the range of the points;
        // otherwise it is left as the base creates it.
        if (! AllowExtrapolation)
        {
          IInterval<double> gfInterval = Points.FullInterval;

          i.FromValue = gfInterval.FromValue;
          i.ToValue = gfInterval.ToValue;
        }
      }

      return ret;
    }

    /// <returns>Inversion of the current <see cref="Interpolation"/>.</returns>
    protected virtual Interpolation DoInvert()
    {
      // The clone already has its own copied points and a cleared cache; the points are then
      // replaced with the inverted set and marked unprepared so they are prepared anew.
      Interpolation c = (Interpolation)Clone();
      c._points = Points.Invert();
      c.IsPrepared = false;
      return c;
    }

    /// <inheritdoc />
    protected override object DoClone(object context)
    {
      Interpolation c = base.DoClone(context) as Interpolation;
      c._points = _points.Clone() as Points;
      c._inversion = null;
      c._isPrepared = false;
      // The field is assigned directly and bypasses the setter, so the clone's handler is
      // subscribed here by hand.
      c._points.PropertyChanged += c.OnPointsPropertyChanged;
      return c;
    }

    private void OnPointsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      IsPrepared = false;
    }
  }
}
