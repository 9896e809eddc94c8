using LorsaRa.Math.LinearAlgebra.Geometry.Channels;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
	/// <summary>
	/// Parameters for meshing a curve, combining the mesher and the channels it needs.
	/// </summary>
	public interface ICurveMeshParameters<V> : IMeshParameters<V> where V : struct, IVector<V, double>
	{
		/// <summary>
		/// Indicates the used curve mesher to create the mesh.
		/// </summary>
		ICurveMesher<V> CurveMesher { get; }

		/// <summary>
		/// Gets the required curve geometry points channels for the mesh creation.
		/// </summary>
		ChannelSetDeclaration<V> RequiredCurveChannels { get; }
	}
}
