/*
 * Declares a named, typed channel bound to points or children, which adds itself to a channel list
 * and writes its bytes. The fast filler adds values in bulk from surface UVs, curve parameters or
 * a plain count. The slow filler works one value at a time through Begin, AddValue, GetValue and
 * End, and Begin receives the mesher, mesh, meshing state and target channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LorsaRa.Common.Collections;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels {
  public interface IChannelDeclaration<V> where V : struct, IVector<V, Double> {
    Type ValueType { get; }
    ChannelBind BindType { get; }
    String Name { get; }
    IChannelFiller Filler { get; }

    void AddToChannelList(IChannelAccess<String> channels, Int32 capacity);
    void AddBytes(List<Byte> bytes);
  }
  
  public interface IFastChannelFiller<V> : IChannelFiller where V : struct, IVector<V, Double> {
    void AddValues(IList list, Vector2[] uvs, IParametricSurface<V> parametricSurface);
    void AddValues(IList list, Double[] ts, IParametricCurve<V> parametricCurve);
    void AddValues(IList list, Int32 count);
  }
  
  public interface ISlowChannelFiller<V> : IChannelFiller where V : struct, IVector<V, Double> {
    void Begin(IParametricMesher<V> mesher, IMesh<V> mesh, MeshingState<V> state, IChannel<String> channel);
    void End();
    void AddValue();
    Object GetValue();
    Boolean ValuesAreEqual(Object o1, Object o2);
  }
}
