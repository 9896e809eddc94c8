/*
 * Meshes a parametric curve into a single polyline element of points spaced evenly in the
 * parameter. Mesh takes the element count from the curve, works out the parameter of each point,
 * fills the declared point channels, then the children channels, and adds one element of point
 * indices to the mesh. Fast channel fillers get all values in one call. Slow fillers are begun
 * with this mesher and called once per point while T holds that point's parameter. Step is the
 * only value that takes part in equality, hashing, serialization and the value bytes, and
 * Activator restores it.
 */
#region using

using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using System;
using System.Collections.Generic;

#endregion using

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  /// <summary>
  /// Represents mesher that mesh curve in fixed step.
  /// </summary>
  public abstract class UniformParametricCurveMesher<V> : CurveMesher<V>, IParametricCurveMesher<V>
    where V : struct, IVector<V, double>
  {
    /// <summary>
    /// The only state compared, hashed, serialized and restored by Activator.
    /// </summary>
    double _step;

    /// <summary>
    /// Constructor.
    /// </summary>
    protected UniformParametricCurveMesher(double step)
    {
      _step = step;
    }

    /// <summary>
    /// Ctor.
    /// </summary>
    protected UniformParametricCurveMesher()
    {
    }

    /// <summary>
    /// Value by that mesher shall be advance to generate next point.
    /// </summary>
    public double Step { get { return _step; } }

    /// <summary>
    /// Set to the curve being meshed and left set after Mesh returns.
    /// </summary>
    public IParametricCurve<V> ParametricCurve { get; private set; }

    /// <summary>
    /// The current point's parameter, set before each round of slow filler AddValue calls.
    /// </summary>
    public double T { get; private set; }


    /// <summary>
    /// <see cref="object.GetHashCode"/>
    /// </summary>
    public override int GetHashCode()
    {
      // Depends only on the step.
      return _step.GetHashCode();
    }

    /// <summary>
    /// <see cref="object.Equals(object)" />
    /// </summary>
    public override bool Equals(object obj)
    {
      var ump = obj as UniformParametricCurveMesher<V>;
      // Any subclass instance with a step within 1e-12 counts as equal.
      return ump != null && _step.Equal(ump._step, 1e-12);
    }

    /// <summary>
    /// <see cref="IParametricMesher{V}.Mesh(IParametric{V},IMesh{V},IMeshingParameters)" />
    /// </summary>
    public override bool Mesh(ICurve<V> curve, IMesh<V> mesh, ICurveMeshParameters<V> parameters)
    {
      var cp = curve as IParametricCurve<V>;
      if (cp == null)
      {
        return false;
      }
      ParametricCurve = cp;

      // A count of zero returns false before anything is added to the mesh.
      var elementsCount = cp.TCount(_step, false);
      if (elementsCount == 0)
        return false;

      var interval = cp.TInterval;
      var isClosed = cp.IsClosed;
      // A closed curve splits the interval into elementsCount gaps because the last point wraps to
      // the first; an open one uses one gap fewer so its last point lands on the end. For an
      // interval of 0..1 and 5 elements, open gives ts 0.25 and points 0 to 1, while closed gives
      // ts 0.2 and points 0 to 0.8.
      int pointsCount = isClosed ? elementsCount : (elementsCount - 1);
      double ts = interval.Length() / pointsCount;
      var t = interval.FromValue;
      var positions = new double[elementsCount];
      // One slot more than the gap count: a closed curve needs this for the closing index, and an
      // open one gets exactly elementsCount slots.
      var elements = new int[pointsCount + 1];

      // New points are numbered after the points already in the mesh.
      var currentPointIndex = mesh.Points.Count;

      // Uses the same start value and repeated addition as the loop below, so the fast fillers'
      // positions match the T values that the slow fillers see.
      InitializeTs(positions, elementsCount, t, ts);

      var fillers = new List<ISlowChannelFiller<V>>();

      // The first pass handles only point-bound channels; children channels come after the points
      // are done.
      foreach (var item in parameters.RequiredCurveChannels)
      {
        if (item.BindType == ChannelBind.Points)
        {
          Common.Collections.IChannel<string> channel = mesh.PointsChannel(item.Name);
          if (channel != null)
          {
            if (item.Filler is IFastChannelFiller<V>)
            {
              (item.Filler as IFastChannelFiller<V>).AddValues(channel.GetData(), positions, cp);
            }
            else if (item.Filler is ISlowChannelFiller<V>)
            {
              var slowFiller = item.Filler as ISlowChannelFiller<V>;
              slowFiller.Begin(this, mesh, null, channel);
              fillers.Add(slowFiller);
            }
          }
          else
          {
            // A declared channel that the mesh lacks aborts the whole call; nothing has been added
            // to the elements at this point.
            throw new Exception("Declared points channel does not exist");
          }
        }
      }

      for (int i = 0; i < elementsCount; ++i)
      {
        // T is set before the fillers run, so each slow filler reads this point's parameter
        // through the mesher passed to Begin.
        T = t;
        foreach (var item in fillers)
          item.AddValue();
        t += ts;
        elements[i] = currentPointIndex;
        ++currentPointIndex;
      }

      foreach (var item in fillers)
        item.End();

      // The list is reused for the children fillers, so the point fillers must be ended before it
      // is cleared.
      fillers.Clear();

      foreach (var item in parameters.RequiredCurveChannels)
      {
        // Fast children fillers are asked for one value, because this method adds exactly one
        // element.
        if (item.BindType == ChannelBind.Children)
        {
          Common.Collections.IChannel<string> channel = mesh.ChildrenChannel(item.Name);
          if (channel != null)
          {
            if (item.Filler is IFastChannelFiller<V>)
            {
              (item.Filler as IFastChannelFiller<V>).AddValues(channel.GetData(), 1);
            }
            else if (item.Filler is ISlowChannelFiller<V>)
            {
              var slowFiller = item.Filler as ISlowChannelFiller<V>;
              slowFiller.Begin(this, mesh, null, channel);
              fillers.Add(slowFiller);
            }
          }
          else
          {
            throw new Exception("Declared children channel does not exist");
          }
        }
      }

      // Repeats the first index so the closed polyline ends where it starts.
      if (isClosed)
        elements[elementsCount] = elements[0];

      mesh.Add(elements);

      // The slow children fillers add their single value only after the element has been added.
      foreach (var item in fillers)
        item.AddValue();
      foreach (var item in fillers)
        item.End();
      return true;
    }

    /// <summary>
    /// <see cref="MeshingParameters.AddBytes(List{byte})"/>
    /// </summary>
    public override void AddBytes(List<byte> bytes)
    {
      // Appends the 8 bytes of the double.
      bytes.AddRange(BitConverter.GetBytes(_step));
    }

    /// <summary>
    /// <see cref="ISerializable.Serialize"/>
    /// </summary>
    public override void Serialize(ISerializationData data)
    {
      // The key "Step" matches what Activator.FillProperties reads.
      data.AddValueType(_step, "Step");
    }

    /// <summary>
    /// Builds each value by repeated addition rather than initialValue + i * step, so rounding can
    /// build up over many points.
    /// </summary>
    static void InitializeTs(double[] ts, int count, double initialValue, double step)
    {
      double v = initialValue;
      for (int i = 0; i < count; ++i)
      {
        ts[i] = v;
        v += step;
      }
    }

    #region nested types

    /// <summary>
    /// Activator.
    /// </summary>
    public abstract class Activator : IObjectActivator
    {
      /// <summary>
      /// <see cref="IObjectActivator.CreateObject(IDeserializationData)"/>
      /// </summary>
      public abstract object CreateObject(IDeserializationData data);

      /// <summary>
      /// <see cref="IObjectActivator.FillProperties(IDeserializationData, object)"/>
      /// </summary>
      public void FillProperties(IDeserializationData data, object item)
      {
        (item as UniformParametricCurveMesher<V>)._step = (double)data.GetPropertyValue("Step");
      }

      /// <summary>
      /// <see cref="IObjectActivator.CanFillProperties"/>
      /// </summary>
      public bool CanFillProperties
      {
        // The step can always be filled in after the object is created.
        get { return true; }
      }
    }

    /// <summary>
    /// Surface meshing phase.
    /// </summary>
    public enum MeshingState
    {
      /// <summary>
      /// Nothing.
      /// </summary>
      None,
      /// <summary>
      /// Creating points.
      /// </summary>
      CreatingPoints,
      /// <summary>
      /// meshing polyline.
      /// </summary>
      MeshingPolyline,
    }


    #endregion nested types
  }
}
