/*
 * Curve contract that adds a validity flag and a closest-point query to the transformable,
 * intersectable and meshable geometry interfaces.
 */
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public interface ICurve<V> : IGeometry<V>, System.ICloneable, System.IEquatable<IGeometry>, IHaveBoundingRegion<V>, ITransformable<V>, IIntersectableSource<V>, IMeshable<ICurveMeshParameters<V>, V>
		where V : struct, IVector<V, double>
	{
		bool IsValidCurve { get; }

		V ClosestPointTo(V point);
	}
}
