using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LorsaRa.Physics.Noises
{
    /// <summary>
    /// Represents the noise data of the <see cref="Noise"/>.
    /// </summary>
    [DebuggerDisplay("{OctaveBandwidth}: {AcousticPower} [dB]")]
    public struct NoiseData : IComparable<NoiseData>, IHaveAvailableProperties, ISerializable
    {
        #region Nested types

        /// <summary>
        /// Represents the <see cref="IObjectActivator"/> for the <see cref="NoiseData"/>.
        /// </summary>
        public class Activator : IObjectActivator
        {
            #region IObjectActivator

            /// <summary>
            /// Gets the <see cref="bool"/> value which indicates whether the object can be initialized by using
            /// <see cref="FillProperties(IDeserializationData, object)"/> method.
            /// </summary>
            public bool CanFillProperties => false;

            /// <summary>
            /// Creates a new <see cref="object"/> which needs to be returned by
            /// <see cref="IXMLSerializer.Deserialize(Stream)"/> method.
            /// </summary>
            /// <param name="data">Data which are provided for a new <see cref="object"/> to be created.</param>
            /// <returns>The new <see cref="object"/> object.</returns>
            public object CreateObject(IDeserializationData data)
            {
                // Both values are unboxed straight to double, so a missing or non-double property
                // throws here.
                double acousticPower = (double)data.GetPropertyValue("AcousticPower");
                return new NoiseData(
                    (double)data.GetPropertyValue("OctaveBandwidth"),
                    acousticPower);
            }

            /// <summary>
            /// Fills the properties value into a given <see cref="object"/>, which was created by using
            /// <see cref="CreateObject(IDeserializationData)"/>.
            /// </summary>
            /// <param name="data">Data which are provided for filling a <see cref="object"/>.</param>
            /// <param name="item">The <see cref="object"/> used for the method <see cref="CreateObject(IDeserializationData)"/> and
            /// which has to be further initialized.</param>
            public void FillProperties(IDeserializationData data, object item) => throw new NotSupportedException();

            #endregion
        }
        #endregion

        #region Fields

        /// <summary>
        /// Represents available <see cref="IProperty"/> > <seealso cref="OctaveBandwidth"/>.
        /// </summary>
        public static readonly IProperty OctaveBandwidthProperty;

        /// <summary>
        /// Represents available <see cref="IProperty"/> > <seealso cref="AcousticPower"/>.
        /// </summary>
        public static readonly IProperty AcousticPowerProperty;

        #endregion

        #region Constructors

        static NoiseData()
        {
            OctaveBandwidthProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<NoiseData>(nameof(OctaveBandwidth), true, true, null);
            AcousticPowerProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<NoiseData>(nameof(AcousticPower), true, true, null);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="NoiseData"/> type.
        /// </summary>
        /// <param name="octaveBandwidth">A specified <see cref="OctaveBandwidth"/> initializing an instance.</param>
        /// <param name="acousticPower">A specified <see cref="AcousticPower"/> initializing an instance.</param>
        public NoiseData(double octaveBandwidth, double acousticPower)
        {
            // NaN levels are accepted and kept. Noise addition treats them as absent bands.
            this.AcousticPower = acousticPower;
            this.OctaveBandwidth = octaveBandwidth;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="double"/> value which indicates the noise octave bandwidth.
        /// </summary>
        public double OctaveBandwidth { get; private set; }

        /// <summary>
        /// Gets the <see cref="double"/> value which indicates the acoustic power.
        /// </summary>
        public double AcousticPower { get; private set; }

        /// <summary>
        /// Gets an enumerator of <see cref="IProperty"/>, which represents a set of available properties.
        /// </summary>
        public IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return OctaveBandwidthProperty;
                yield return AcousticPowerProperty;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compare this object with another <see cref="NoiseData"/>.
        /// </summary>
        /// <param name="other">The <see cref="NoiseData"/> with which this instance has to be compared.</param>
        /// <returns>A value indicating whether this instance is less, equal, or greater
        /// than designated <see cref="NoiseData"/>.</returns>
        public int CompareTo(NoiseData other)
        {
            // Ordering uses frequency only, so two bands with the same frequency and different
            // power compare as equal.
            return OctaveBandwidth.CompareTo(other.OctaveBandwidth);
        }

        #region ISerializable

        /// <summary>
        /// Serializes a given <see cref="ISerializationData"/>.
        /// </summary>
        /// <param name="data">The <see cref="ISerializationData"/> which will be serialized.</param>
        public void Serialize(ISerializationData data)
        {
            // The activator reads these values back by name, so the names must match the strings
            // used there.
            data.AddValueType(AcousticPower, nameof(AcousticPower));
            data.AddValueType(OctaveBandwidth, nameof(OctaveBandwidth));
        }

        #endregion

        #endregion
    }
}
