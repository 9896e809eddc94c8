/*
 * Collects a geometry's type and a byte sequence describing its values, so that two geometries can
 * be compared by content rather than by reference. Equals matches the types in order and then the
 * bytes in order. GetHashCode mixes in only the first type, the byte count and the first non-zero
 * byte, and caches the result in _hash.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  public class GeometryValueHash
  {
    /// <summary>
    /// Cached hash, where zero means not yet computed. A hash that works out to zero is therefore
    /// recomputed on every call.
    /// </summary>
    private Int32 _hash;
    private List<Byte> _valueHashCodes;
    private List<Type> _types;

    public GeometryValueHash(Type type)
    {
      _types = new List<Type>(1);
      _valueHashCodes = new List<Byte>();
      _types.Add(type);
    }

    public List<Byte> ValueHashCodes
    {
      get { return _valueHashCodes; }
    }

    public List<Type> Types
    {
      get { return _types; }
    }

    public Boolean Equals(GeometryValueHash other)
    {
      if (_types.Count != other.Types.Count)
      {
        return false;
      }

      for (Int32 i = 0; i < _types.Count; i++)
      {
        if (_types[i] != other.Types[i])
        {
          return false;
        }
      }

      if (ValueHashCodes.Count != other.ValueHashCodes.Count)
      {
        return false;
      }

      for (Int32 i = 0; i < ValueHashCodes.Count; i++)
      {
        if (ValueHashCodes[i] != other.ValueHashCodes[i])
        {
          return false;
        }
      }

      return true;
    }

    public override Boolean Equals(Object obj)
    {
      if (obj is GeometryValueHash)
      {
        return Equals(obj as GeometryValueHash);
      }
      else
      {
        // Any other object falls back to reference equality.
        return base.Equals(obj);
      }
    }

    public override Int32 GetHashCode()
    {
      // Bytes added after a non-zero hash is cached do not change it. Example: a first type hash h
      // and bytes {0, 5, 9} give h ^ 3 ^ 5.
      if (_hash == 0 && _types.Count > 0)
      {
        _hash = _types[0].GetHashCode() ^ _valueHashCodes.Count.GetHashCode();

        for (Int32 i = 0; i < _valueHashCodes.Count; i++)
        {
          Byte valueHashCode = _valueHashCodes[i];

          if (valueHashCode != 0)
          {
            _hash = _hash ^ valueHashCode;
            break;
          }
        }
      }

      return _hash;
    }
  }
}
