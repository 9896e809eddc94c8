/*
 * Declares a filler that gets a parametric mesher and a channel of strings through Begin, and
 * offers value adding, retrieval and object comparison.
 */
using System;
using LorsaRa.Common.Collections;
namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public interface IChannelFiller<V>
       where V : struct, IVector<V, double>
    {
        IParametricMesher<V> Mesher { get; }
        void Begin(IParametricMesher<V> mesher, IChannel<String> channel);
        void End();
        void AddValue();
        Object GetValue();
        bool Equals(Object o1, Object o2);
    }
}
