/*
 * A marker combining ICompatible<I> and ISuitable<I>; V only constrains the vector type.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling;

namespace LorsaRa.Modelling.Scene.Viewers
{
    public interface IViewer<V, I>: ICompatible<I>, ISuitable<I>
        where V: struct, IVector<V, double>
    {
    }
}
