/*
 * Declares two line queries over any ILine type: a boolean test and one that returns the
 * intersection point. Both take a tolerance, a visibility flag and a predicate over candidates.
 */
using System;
using LorsaRa.Math.LinearAlgebra.Geometry;
namespace LorsaRa.Math.LinearAlgebra
{
    // the intersection can be tested
    public interface ILineIntersectable<V> where V : struct, IVector<V, double>
    {
        bool Intersect<L>(L line, double tolerance, bool onlyVisible, Predicate<ILineIntersectable<V>> predicate) where L : ILine<V>;
        IPointIntersection<V> Intersection<L>(L line, double tolerance, bool onlyVisible, Predicate<ILineIntersectable<V>> predicate) where L : ILine<V>;
    }
}
