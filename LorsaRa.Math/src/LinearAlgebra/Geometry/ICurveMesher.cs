/*
 * Turns a curve into mesh data under the given parameters and reports a bool; AddBytes writes the
 * mesher into a byte list.
 */
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	public interface ICurveMesher<V> where V : struct, IVector<V, double>
	{
		bool Mesh(ICurve<V> curve, IMesh<V> mesh, ICurveMeshParameters<V> parameters);

		//Serialization support
		void AddBytes(List<byte> bytes);
	}
}
