namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    public interface IParametricMesher<V> where V : struct, IVector<V, double>
    {
    }

    /// <summary>
    /// A mesher that walks a parametric curve; <see cref="T"/> is the parameter being meshed.
    /// </summary>
    public interface IParametricCurveMesher<V> : IParametricMesher<V> where V : struct, IVector<V, double>
    {
        IParametricCurve<V> ParametricCurve { get; }
        double T { get; }
    }
}
