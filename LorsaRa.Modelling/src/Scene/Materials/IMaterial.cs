using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Materials
{
	/// <summary>
	/// The material a geometry is drawn with.
	/// </summary>
	/// <typeparam name="V">The vector type of the points in the geometry.</typeparam>
	public interface IMaterial<V> : IHaveAvailableProperties, ISerializable, System.ICloneable where V : struct, IVector<V, double>
	{
	}
}
