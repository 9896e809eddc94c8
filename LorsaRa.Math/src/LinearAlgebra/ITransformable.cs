/*
 * Anything that a transformation over V changes in place.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra
{
	public interface ITransformable<V> where V : struct, IVector<V, double>
	{
		void Transform(ITransformation<V, double> transformation);
	}
}
