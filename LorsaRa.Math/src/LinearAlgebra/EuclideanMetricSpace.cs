/*
 * Supplies a metric over double-valued vectors, exposed as one shared Instance so callers need not
 * construct their own.
 */
namespace LorsaRa.Math.LinearAlgebra
{
    internal class EuclideanMetricSpace<T> : IMetricSpace<T, double> where T : IVector<double>
    {
        public static readonly EuclideanMetricSpace<T> Instance = new EuclideanMetricSpace<T>();

        public double Distance(T p1, T p2)
        {
            return 0.0;
        }

        public double FastDistance(T p1, T p2)
        {
            return 0.0;
        }
    }
}
