using LorsaRa.Common;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Represents the parameters of a generic mesher.
    /// </summary>
    public class CurveMeshParameters<V> : MeshParameters<V>, ICurveMeshParameters<V> where V : struct, IVector<V, Double>
    {
        static CurveMeshParameters()
        {
            // Three-component vectors get the 3D position channel, every other vector type the 2D
            // one.
            if (typeof(V) == typeof(Vector3))
                DefaultChannelSetDeclaration = new ChannelSetDeclaration<V>(CommonChannelsD3.Position as IChannelDeclaration<V>);
            else
                DefaultChannelSetDeclaration = new ChannelSetDeclaration<V>(CommonChannelsD2.Position as IChannelDeclaration<V>);
        }

        #region Serialization

        public class Activator : MeshParameters<V>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Uses the protected constructor, which leaves CurveMesher null until
                // FillProperties sets it.
                return new CurveMeshParameters<V>(100.0);
            }

            public override void FillProperties(IDeserializationData data, Object item)
            {
                base.FillProperties(data, item);

                (item as CurveMeshParameters<V>).CurveMesher = data.GetPropertyValue("CurveMesher") as ICurveMesher<V>;
                (item as CurveMeshParameters<V>).RequiredCurveChannels = data.GetPropertyValue("RequiredCurveChannels") as ChannelSetDeclaration<V>;
            }
        }

        #endregion

        /// <summary>
        /// Creates a instance of this class which cannot be compared with another.
        /// </summary>
        /// <param name="infiniteLength">
        /// The length to use for <see cref="IInfinite"/> objects. 
        /// When <see cref="ICanHaveInfinite{V}.IsInfinite"/> is false, this parameter is ignored.
        /// </param>
        protected CurveMeshParameters(double infiniteLength = 100.0)
            : base(infiniteLength)
        {
            RequiredCurveChannels = DefaultChannelSetDeclaration;
        }

        /// <summary>
        /// Creates an instance of a class implementing the <see cref="IMeshParameters{V}"/>.
        /// </summary>
        /// <param name="curveMesher">The mesher to use.</param>
        /// <param name="infiniteLength">
        /// The length to use for <see cref="IInfinite"/> objects. 
        /// When <see cref="ICanHaveInfinite{V}.IsInfinite"/> is false, this parameter is ignored. 
        /// </param>
        public CurveMeshParameters(ICurveMesher<V> curveMesher, double infiniteLength = 100.0)
            : base(infiniteLength)
        {
            ValidationHelper.ValidateNonNullArgument(curveMesher, "curveMesher");

            CurveMesher = curveMesher;
            RequiredCurveChannels = DefaultChannelSetDeclaration;
        }

        /// <summary>
        /// Creates an instance of <see cref="CurveMeshParameters{V}"/> using required <see cref="ChannelSetDeclaration{V}"/>.
        /// </summary>
        /// <param name="curveMesher">The mesher to use.</param>
        /// <param name="channelSetDeclaration">All channels which the mesher will provide.</param>
        /// <param name="infiniteLength">The length of infinite meshes.</param>
        public CurveMeshParameters(ICurveMesher<V> curveMesher, ChannelSetDeclaration<V> channelSetDeclaration, double infiniteLength = 100.0)
            : base(infiniteLength)
        {
            ValidationHelper.ValidateNonNullArgument(curveMesher, "curveMesher");

            CurveMesher = curveMesher;

            if (channelSetDeclaration != null)
                RequiredCurveChannels = channelSetDeclaration;
            else
                RequiredCurveChannels = DefaultChannelSetDeclaration;
        }

        /// <summary>
        /// The channels which the curve mesher hass to provide.
        /// </summary>
        public ChannelSetDeclaration<V> RequiredCurveChannels { get; private set; }

        /// <summary>
        /// The curve mesher which to use to create the mesh.
        /// </summary>
        public ICurveMesher<V> CurveMesher { get; private set; }

        /// <summary>
        /// The hash to use when storing meshes used parameter sets.
        /// </summary>
        /// <returns>The hash code to use as hash for storing.</returns>
        public override int GetHashCode()
        {
            // Throws if CurveMesher is null, as after the protected constructor.
            return CurveMesher.GetHashCode() + RequiredCurveChannels.GetHashCode();
        }

        /// <summary>
        /// Determines whether this mesh parameters are equal to the other one.
        /// </summary>
        /// <param name="other">The other parameters.</param>
        /// <returns>True, when they are equal.</returns>
        public override bool Equals(IMeshParameters<V> other)
        {
            if (!base.Equals(other))
                return false;

            var b = other as CurveMeshParameters<V>;
            if (b == null)
                return false;


            // The base comparison runs first, so shared mesh settings must match before the mesher
            // and channels are compared.
            return CurveMesher.Equals(b.CurveMesher) && RequiredCurveChannels.Equals(b.RequiredCurveChannels);
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(CurveMesher, "CurveMesher", SerializationType.ReferenceType);
            data.Add(RequiredCurveChannels, "RequiredCurveChannels", SerializationType.ReferenceType);
        }

        /// <summary>
        /// Provides the default <see cref="ChannelSetDeclaration{V}"/>.
        /// </summary>
        protected static ChannelSetDeclaration<V> DefaultChannelSetDeclaration { get; private set; }

        /// <summary>
        /// Fills the given hash with the self collected information for the hashcode computation.
        /// </summary>
        protected override void FillGeometryHashCode(MeshParametersValueHash hash)
        {
            // The null check covers instances made by the protected constructor.
            if (CurveMesher != null)
                CurveMesher.AddBytes(hash.ValueHashCodes);
        }
    }
}
