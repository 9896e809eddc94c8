using System;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Class that holds values that are used to compute a unique value hash for a single instance type. It will be used by <see cref="ITriangleMesh{V}"/> definition.
    /// </summary>
    public class MeshParametersValueHash : IEquatable<MeshParametersValueHash>
    {
        private List<byte> _valueHashCodes;
        private Type _type;

        /// <summary>
        /// Creates an instance of a <see cref="MeshParametersValueHash"/>.
        /// </summary>
        /// <param name="type">Type that its hash code will be computed.</param>
        public MeshParametersValueHash(Type type)
        {
            _type = type;
            _valueHashCodes = new List<byte>();
        }

        /// <summary>
        /// Type whose hash code will be computed.
        /// </summary>
        public Type Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Collection of byte values that uniquely identifies some of the value properties of an instance of a shape definition type. Also the type hash code can be found here.
        /// </summary>
        public byte[] TypeBytes
        {
            get
            {
                // Only the type's runtime hash is converted; it is not part of ValueHashCodes or
                // of GetHashCode below.
                return BitConverter.GetBytes(Type.GetHashCode());
            }
        }

        /// <summary>
        /// Collection of byte values that uniquely identifies some of the value properties of an instance of a shape definition type. Also the type hash code can be found here.
        /// Classes that implement <see cref="MeshParameters{V}"/> should add values here so they can be uniquely identified for cache purposes.
        /// </summary>
        public List<byte> ValueHashCodes
        {
            get
            {
                return _valueHashCodes;
            }
        }

        /// <summary>
        /// Get a hash code for this mesh parameters value hash.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // Sums the bytes, so order does not matter here: bytes {1,2} and {2,1} both give 3.
            // Equals still compares order, so this stays consistent with it.
            int hashCode = 0;
            for(int i = 0; i < _valueHashCodes.Count; i++)
            {
                hashCode += _valueHashCodes[i];
            }
            return hashCode;
        }

        /// <summary>
        /// Equals items from this class.
        /// </summary>
        /// <param name="other">Other value.</param>
        /// <returns>True if the values has the same hash code. False otherwise.</returns>
        public bool Equals(MeshParametersValueHash other)
        {
            if (other == null)
                return false;

            // Types are compared by reference, so a derived type never equals its base even with
            // identical bytes.
            if (_type != other._type)
                return false;

            if (ValueHashCodes.Count != other.ValueHashCodes.Count)
            {
                return false;
            }

            for (int i = 0; i < ValueHashCodes.Count; i++)
            {
                if (ValueHashCodes[i] != other.ValueHashCodes[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to the current <see cref="MeshParametersValueHash"/>.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with the current <see cref="MeshParametersValueHash"/>.</param>
        /// <returns>true if the specified <see cref="Object"/> is equal to the current <see cref="MeshParametersValueHash"/>; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as MeshParametersValueHash);
        }
    }
}
