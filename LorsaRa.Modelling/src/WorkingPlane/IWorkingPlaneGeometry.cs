/*
 * Working plane geometry with a normal, a settable snap point step and point projection.
 * GetSnapPoint returns a bool and can write its result into the caller's snapPoint through ref.
 */
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Modelling.WorkingPlane
{
    public interface IWorkingPlaneGeometry<V>: IModellingGeometry<V>
        where V: struct, IVector<V, double>
    {
        double                          SnapPointsStep { get; set; }
        V                               Normal { get; }

        V                               ProjectPointOnPlane(V point);
        bool                            GetSnapPoint(
                                            ISnapParameters<V>      snapParameters,
                                        ref SnapPoint<V>            snapPoint);
    }
}
