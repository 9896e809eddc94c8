/*
 * Exposes a distance tolerance, an angle tolerance and a distance rounding.
 */
using System;
namespace LorsaRa.Math.Geometry
{
    public interface ITolerances<T>
        where T : IComparable<T>
    {
        T DistanceTolerance { get; }
        T AngleTolerance { get; }
        T DistanceRounding { get; }
    }
}
