using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// A key of <see cref="MeshCache{MT}"/>.
    /// </summary>
    public interface ICacheKey : IEquatable<ICacheKey>
    {
    }
}
