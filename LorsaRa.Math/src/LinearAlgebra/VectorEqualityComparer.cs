/*
 * Treats two vectors as equal when the distance between them is within a fixed tolerance, and
 * offers shared instances for 1E-12 and 1E-6.
 */
using System;
using System.Collections.Generic;
 
namespace LorsaRa.Math.LinearAlgebra
{
    public class VectorEqualityComparer<V> : IEqualityComparer<V> where V : struct, IVector<V, double>
    {
        private double _toleranceSquared;

        public static VectorEqualityComparer<V> Comparer1E12Instance = new VectorEqualityComparer<V>(1E-12);
        public static VectorEqualityComparer<V> Comparer1E6Instance = new VectorEqualityComparer<V>(1E-6);

        public VectorEqualityComparer(double tolerance)
        {
            // Squaring once lets Equals compare squared distance without taking a square root: a
            // tolerance of 1E-6 stores 1E-12, so vectors 1E-7 apart count as equal.
            _toleranceSquared = tolerance * tolerance;
        }

        public bool Equals(V x, V y)
        {
            return x.DistanceSquared(y) <= _toleranceSquared;
        }

        public int GetHashCode(V vector)
        {
            return 0; // bad, but a comperator shouldn't be used as a hashmap key anyway
        }
    }
}
