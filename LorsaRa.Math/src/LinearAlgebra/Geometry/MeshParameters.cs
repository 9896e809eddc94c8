using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Class that holds the information that is needed by the <see cref="IMesher{V,GP,MP}"/> to create a <see cref="IMesh{V}"/> for a geometry. Also can be use to
    /// identify which data from different instances of <see cref="IMesh{V}"/> for the same geometry is the same and thus in objects that create
    /// this parameters should have appropiated Equals and GetHashCode implemented.
    /// </summary>
    /// <typeparam name="V">Type of vector for the geometry.</typeparam>
    public abstract class MeshParameters<V> : IMeshParameters<V>, ISerializable
        where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Minimum mesh step.
        /// </summary>
        public static int MinMeshStep = 6;

        /// <summary>
        /// Spelling of this field and of the property below is kept as is; serialization uses the
        /// key "InfiniteLenght", so renaming the key breaks reading stored data.
        /// </summary>
        private double _infiniteLenght;
        private MeshParametersValueHash _valueHash;

        /// <summary>
        /// Creates an instance of a <see cref="MeshParameters{V}"/>.
        /// </summary>
        /// <param name="infiniteLength">Default length when infinite axis is found on neasured component meshes.</param>
        protected MeshParameters(double infiniteLength = 100)
        {
            _infiniteLenght = infiniteLength;
        }

        /// <summary>
        /// Default length when infinite axis is found on neasured component meshes.
        /// </summary>
        public double InifiniteLenght
        {
            get { return _infiniteLenght; }
        }

        /// <summary>
        /// Used by derived types to compute hash codes based on geometry properties.
        /// </summary>
        /// <param name="hash">Object to where component's values are appended.</param>
        protected abstract void FillGeometryHashCode(MeshParametersValueHash hash);

        /// <summary>
        /// Calculates a have code for this mesh parameters based on mesh parameters.
        /// </summary>
        /// <returns>The mesh parameter hash code.</returns>
        public MeshParametersValueHash ValueHash
        {
            get
            {
                // The hash is built once and cached; later changes to fields that feed
                // FillGeometryHashCode are not reflected unless the cached instance is cleared.
                if (_valueHash == null)
                {
                    // The runtime type is recorded so hashes of different derived types never
                    // compare equal even when their bytes match.
                    _valueHash = new MeshParametersValueHash(GetType());
                    this.FillGeometryHashCode(_valueHash);
                }
                return _valueHash;
            }
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // A constant hash puts every instance in the same bucket; this keeps GetHashCode
            // consistent with any Equals a derived type defines, at the cost of linear lookups in
            // hash sets.
            return 0;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as IMeshParameters<V>);
        }

        /// <inheritdoc />
        public virtual bool Equals(IMeshParameters<V> other)
        {
            // Returns false when other is null or not a MeshParameters, because the
            // null-conditional yields a null double that never equals a value.
            return (other as MeshParameters<V>)?.InifiniteLenght == InifiniteLenght;
        }

        /// <inheritdoc />
        public virtual void Serialize(ISerializationData data)
        {
            // The key name must match the one read back in Activator.FillProperties.
            data.AddValueType(_infiniteLenght, "InfiniteLenght");
        }

        /// <summary>
        /// Serialization activator for <see cref="MeshParameters{V}"/>.
        /// </summary>
        public abstract class Activator : IObjectActivator
        {
            /// <inheritdoc />
            public bool CanFillProperties => true;

            /// <inheritdoc />
            public abstract object CreateObject(IDeserializationData data);

            /// <inheritdoc />
            public virtual void FillProperties(IDeserializationData data, object item)
            {
                (item as MeshParameters<V>)._infiniteLenght = (double)data.GetPropertyValue("InfiniteLenght");
            }
        }
    }
}
