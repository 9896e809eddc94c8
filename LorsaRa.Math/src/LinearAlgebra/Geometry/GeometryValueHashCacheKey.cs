/*
 * Forms a cache key from a geometry's value hash, a mesh parameters hash and a mesh type, and two
 * keys are equal only when all three match. The hash code comes from the geometry hash alone and
 * is taken once, in the constructor.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  public class GeometryValueHashCacheKey : ICacheKey
  {
    private Type _meshType;
    private GeometryValueHash _geometryHashCode;
    private MeshParametersValueHash _meshParametersHashCode;
    private Int32 _hashCode;

    public GeometryValueHashCacheKey(GeometryValueHash geometryHash, MeshParametersValueHash meshParametersHash, Type meshType)
    {
      _meshType = meshType;
      _geometryHashCode = geometryHash;
      _meshParametersHashCode = meshParametersHash;
      _hashCode = _geometryHashCode.GetHashCode();
    }

    public GeometryValueHashCacheKey(IGeometry geometry, MeshParametersValueHash meshParametersHash, Type meshType)
    {
      var geometryHash = new GeometryValueHash(geometry.GetType());
      // The geometry must write its bytes before GetHashCode runs below, because GeometryValueHash
      // caches its first non-zero result.
      geometry.FillGeometryHashCode(geometryHash);
      _meshType = meshType;
      _geometryHashCode = geometryHash;
      _meshParametersHashCode = meshParametersHash;
      _hashCode = _geometryHashCode.GetHashCode();
    }

    public Boolean Equals(ICacheKey other)
    {
      if (((Object)other) is GeometryValueHashCacheKey otherKey)
      {
        // Keys with the same geometry but different mesh parameters or mesh type share a hash
        // code, yet they compare unequal here.
        return _meshType == otherKey._meshType && _geometryHashCode.Equals(otherKey._geometryHashCode) && _meshParametersHashCode.Equals(otherKey._meshParametersHashCode);
      }
      else
      {
        return false;
      }
    }

    public override Boolean Equals(Object obj)
    {
      if (obj is GeometryValueHashCacheKey key)
      {
        return Equals(key);
      }
      else
      {
        return false;
      }
    }

    public override Int32 GetHashCode()
    {
      return _hashCode;
    }
  }
}
