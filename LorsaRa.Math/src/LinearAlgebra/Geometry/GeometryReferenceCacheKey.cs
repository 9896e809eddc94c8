/*
 * Cache key that pairs a geometry object with a mesh type and a mesh-parameters hash; two keys are
 * equal only when all three are equal by Equals.
 */
using System;
using LorsaRa.Common;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    public class GeometryReferenceCacheKey : ICacheKey
    {
        public GeometryReferenceCacheKey(object geometry,MeshParametersValueHash meshParametersHash, Type meshType)
        {
            _meshType = meshType;
            _geometry = geometry;
            _meshParametersHashCode = meshParametersHash;
        }

        public object Geometry
        {
            get { return _geometry;}
        }

        public bool Equals(ICacheKey other)
        {
            var refKey = other as GeometryReferenceCacheKey;
            // A null key, or a key of any other ICacheKey type, never matches.
            if(refKey == null)return false;
            return _geometry.Equals(refKey._geometry) && _meshType.Equals(refKey._meshType) 
                                                 && _meshParametersHashCode.Equals(refKey._meshParametersHashCode);
        }

        public override bool Equals(object obj)
        {
            return obj is GeometryReferenceCacheKey && Equals((GeometryReferenceCacheKey)obj);
        }

        /// <summary>
        /// Hashes the geometry alone; keys that are equal share equal geometry, so they still get
        /// equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return _geometry.GetHashCode();
        }

        Type _meshType;
        object _geometry;
        MeshParametersValueHash _meshParametersHashCode;
    }
}
