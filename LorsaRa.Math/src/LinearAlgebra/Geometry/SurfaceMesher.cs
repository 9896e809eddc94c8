#region using

using LorsaRa.Common.XML;
using System.Collections.Generic;

#endregion using

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  /// <summary>
  /// Provides base functionality for mesher descriptors.
  /// </summary>
  /// <remarks>
  /// - must have ctor accepting no arguments with protected accessor.
  /// - must implement <see cref="object.GetHashCode()"/> and <see cref="object.Equals(object)"/>.
  /// - must attribute class with <see cref="T:LorsaRa.DataClassAttribute"/> attribute.
  /// </remarks>
  public abstract class SurfaceMesher<V> : ISurfaceMesher<V>, ISerializable
    where V : struct, IVector<V, double>
  {
    /// <summary>
    /// <see cref="IGeometryElementDescriptor.AddBytes(List{byte})"/>
    /// </summary>
    public abstract void AddBytes(List<byte> bytes);

    /// <summary>
    /// <see cref="ISurfaceMesher{V}.Mesh"/>
    /// </summary>
    public abstract bool Mesh(ISurface<V> surface, IMesh<V> mesh, ISurfaceMeshParameters<V> parameters);

    /// <summary>
    /// <see cref="ISerializable.Serialize"/>
    /// </summary>
    public abstract void Serialize(ISerializationData data);
  }
}
