using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Physics.Flows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Physics.Noises
{
    /// <summary>
    /// Represents noise.
    /// </summary>
    public class Noise : NotifyPropertyChange, INoise
    {
        #region Nested types

        /// <summary>
        /// Represents the <see cref="IObjectActivator"/> for the <see cref="Noise"/>.
        /// </summary>
        public new class Activator : IObjectActivator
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
                AcousticData acousticData = data.GetPropertyValue("AcousticData") as AcousticData;
                return new Noise(acousticData);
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
        /// Represents available <see cref="IProperty"/> > <seealso cref="TotalNoisePower"/>.
        /// </summary>
        public static readonly IProperty TotalNoisePowerProperty;

        /// <summary>
        /// Represents available <see cref="IProperty"/> > <seealso cref="AcousticData"/>.
        /// </summary>
        public static readonly IProperty AcousticDataProperty;

        /// <summary>
        /// Represents available <see cref="IProperty"/> > <seealso cref="NonFilteredTotalNoisePower"/>.
        /// </summary>
        public static readonly IProperty NonFilteredTotalNoisePowerProperty;

        /// <summary>
        /// Represents available <see cref="IProperty"/> > <seealso cref="AFilteredTotalNoisePower"/>.
        /// </summary>
        public static readonly IProperty AFilteredTotalNoisePowerProperty;

        /// <summary>
        /// Represents the acoustic data.
        /// </summary>
        private AcousticData _acousticData;
        #endregion

        #region Constructors

        static Noise()
        {
            IProperty property;

            property = TotalNoisePowerProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Noise>(nameof(TotalNoisePower), true, false, null);
            Metadata.IsReadOnlyValueAccess[property.Metadata] = true;
            Metadata.IsReadOnlyValue[property.Metadata] = true;
            Metadata.IsReadOnly[property.Metadata] = true;

            property = AcousticDataProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Noise>(nameof(AcousticData), true, false, null);
            Metadata.IsReadOnlyValueAccess[property.Metadata] = true;
            Metadata.IsReadOnlyValue[property.Metadata] = false;
            Metadata.IsReadOnly[property.Metadata] = false;

            property = NonFilteredTotalNoisePowerProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Noise>(nameof(NonFilteredTotalNoisePower), true, false, null);
            Metadata.IsReadOnlyValueAccess[property.Metadata] = true;
            Metadata.IsReadOnlyValue[property.Metadata] = true;
            Metadata.IsReadOnly[property.Metadata] = true;

            property = AFilteredTotalNoisePowerProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Noise>(nameof(AFilteredTotalNoisePower), true, false, null);
            Metadata.IsReadOnlyValueAccess[property.Metadata] = true;
            Metadata.IsReadOnlyValue[property.Metadata] = true;
            Metadata.IsReadOnly[property.Metadata] = true;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Noise"/> type.
        /// </summary>
        /// <param name="acousticData">A specified <see cref="AcousticData"/> initializing an instance.</param>
        public Noise(AcousticData acousticData)
        {
            ValidationHelper.ValidateNonNullArgument(acousticData, nameof(acousticData));
            _acousticData = acousticData;
            RegisterSubChange(true, _acousticData, nameof(AcousticData));
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Noise"/> type.
        /// </summary>
        /// <param name="weightFilter">A specified <see cref="WeightFilter"/> initializing an instance.</param>
        public Noise(WeightFilter weightFilter)
        {
            _acousticData = new AcousticData(weightFilter);
            RegisterSubChange(true, _acousticData, nameof(AcousticData));
        }
        #endregion

        /// <summary>
        /// Adds two noises band by band as incoherent sources: each level is turned back into
        /// linear power, the powers are summed, and the sum is converted to decibels again. Two
        /// equal bands of 80 dB give 10·log10(2·10^8) ≈ 83.01 dB. Null operands are not checked, so
        /// a null noise throws on first access.
        /// </summary>
        public static Noise operator +(Noise a, Noise b)
        {
            // Both noises need the same number of bands and the same weighting, because bands are
            // paired by index and the result takes the weighting of the first noise.
            if (a.AcousticData.NoiseData.Count != b.AcousticData.NoiseData.Count)
            {
                throw new NotSupportedException("Acoustic data of both noises doesn't have same octave bandwith count.");
            }
            if (a.AcousticData.CorrectionFilterType != b.AcousticData.CorrectionFilterType)
            {
                throw new NotSupportedException("Acoustic data of both noises doesn't have same correction filter type.");
            }

            // The result starts as an empty noise with the shared weighting. Bands are appended in
            // the order of the first noise.
            var newNoise = new Noise(a.AcousticData.CorrectionFilterType);
            for (int i = 0; i < a.AcousticData.NoiseData.Count; i++)
            {
                NoiseData aNoiseData = a.AcousticData.NoiseData[i],
                    bNoiseData = b.AcousticData.NoiseData[i];

                double aOctaveBandwidth = aNoiseData.OctaveBandwidth,
                    bOctaveBandwidth = bNoiseData.OctaveBandwidth,
                    aAcousticPower = aNoiseData.AcousticPower,
                    bAcousticPower = bNoiseData.AcousticPower;

                // A band that is NaN in both noises is left out of the result completely, so the
                // result can have fewer bands than either operand.
                if (double.IsNaN(aAcousticPower) && double.IsNaN(bAcousticPower))
                {
                    continue;
                }

                // A NaN on one side counts as 0 dB. This is not silence: 0 dB still adds 10^0 = 1
                // to the linear sum.
                aAcousticPower = double.IsNaN(aAcousticPower) ? 0 : aAcousticPower;
                bAcousticPower = double.IsNaN(bAcousticPower) ? 0 : bAcousticPower;

                // When both levels are exactly 0, the band stays at 0 rather than becoming
                // 10·log10(2) ≈ 3.01 dB.
                double newPower = Helper.AddLevels(aAcousticPower, bAcousticPower);

                // Bands are paired by position, and each pair must have the same frequency. A
                // mismatch throws only when that index is reached, after the earlier bands have
                // already been added to the new noise.
                if (aOctaveBandwidth == bOctaveBandwidth)
                {
                    newNoise.AcousticData.NoiseData.Add(new NoiseData(aOctaveBandwidth, newPower));
                    continue;
                }
                throw new NotSupportedException($"Values of octave bandwidth of each noises on {i}. index are different");
            }

            return newNoise;
        }

        #region Properties

        /// <summary>
        /// Gets the <see cref="double"/> value which represents total noise power.
        /// </summary>
        public double TotalNoisePower => Helper.GetTotalNoisePower(AcousticData.NoiseData);

        /// <summary>
        /// Gets the <see cref="AcousticData"/> which represents an <see cref="INoise"/> acoustic data.
        /// </summary>
        public AcousticData AcousticData
        {
            get
            {
                return _acousticData;
            }
            private set
            {
                // The change is flagged by reference identity, so assigning the same instance
                // raises no notification.
                SetValue<AcousticData>(nameof(AcousticData), !ReferenceEquals(value, _acousticData), value, ref _acousticData);
            }
        }

        /// <summary>
        /// Gets the <see cref="WeightFilter"/> of this noise.
        /// </summary>
        public WeightFilter WeightFilter => AcousticData.CorrectionFilterType;

        /// <summary>
        /// Gets an enumerator of <see cref="IProperty"/>, which represents a set of available properties.
        /// </summary>
        public IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return AcousticDataProperty;
                // The A-weighted and non-filtered totals have registered properties, but they are
                // not listed here.
                yield return TotalNoisePowerProperty;
            }
        }

        #endregion


        #region Methods


        #region Noise methods

        /// <summary>
        /// These lists are computed again on every access. When the requested weighting matches the
        /// stored one, the stored list itself is returned rather than a copy.
        /// </summary>
        public OrderedList<NoiseData> NonFilteredAcousticData => GetFilteredNoiseData(WeightFilter.None);
        public OrderedList<NoiseData> AFilteredAcousticData => GetFilteredNoiseData(WeightFilter.A);

        public OrderedList<NoiseData> BFilteredAcousticData => GetFilteredNoiseData(WeightFilter.B);

        public OrderedList<NoiseData> CFilteredAcousticData => GetFilteredNoiseData(WeightFilter.C);

        public OrderedList<NoiseData> DFilteredAcousticData => GetFilteredNoiseData(WeightFilter.D);

        public OrderedList<NoiseData> ZFilteredAcousticData => GetFilteredNoiseData(WeightFilter.Z);

        public double NonFilteredTotalNoisePower => Helper.GetTotalNoisePower(NonFilteredAcousticData);

        public double AFilteredTotalNoisePower => Helper.GetTotalNoisePower(AFilteredAcousticData);

        #endregion

        #region NotifyPropertyChange methods

        /// <summary>
        /// Serializes a given <see cref="ISerializationData"/>.
        /// </summary>
        /// <param name="data">The <see cref="ISerializationData"/> which will be serialized.</param>
        public void Serialize(ISerializationData data)
        {
            // Only the acoustic data is written. The activator rebuilds the noise from that one
            // value, and every total is derived from it.
            data.AddReferenceType(_acousticData, nameof(AcousticData));
        }

        /// <summary>
        /// Does the actual clone. Any class that inherits from <see cref="ICloneableEx"/> should implement
        /// this method instead of <seealso cref="ICloneableEx.Clone(object)"/>.
        /// </summary>
        /// <param name="context">Context of <see cref="ICloneableEx.Clone(object)"/>.</param>
        /// <returns>Clone of this object.</returns>
        protected override object DoClone(object context)
        {
            Noise noise;
            (noise = (base.DoClone(context) as Noise))._acousticData = AcousticData.Clone() as AcousticData;
            noise.RegisterSubChange(true, noise.AcousticData, nameof(AcousticData));
            return noise;
        }

        /// <summary>
        /// Called when sub property of this instance changed.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> that contains the event data.</param>
        /// <param name="data">The value which was passed in <see cref="RegisterSubChange(bool, object, object)"/>
        /// registration.</param>
        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            base.OnSubChanged(sender, e, data);
            // A change of weighting changes the meaning of every stored level, so the derived
            // properties are reported as changed. Changes to band values do not reach this branch.
            if (sender == AcousticData && e.SinglePropertyName() == nameof(AcousticData.CorrectionFilterType))
            {
                OnPropertyChanged(nameof(WeightFilter));
                OnPropertyChanged(nameof(TotalNoisePower));
            }
        }

        #endregion

        #endregion

        #region Tools

        /// <summary>
        /// Filters the noise data by the filter.
        /// </summary>
        /// <param name="filter">The <see cref="WeightFilter"/> by which the noise data is going to be filtered</param>
        /// <returns>A filtered <see cref="NoiseData"/></returns>
        /// <exception cref="NotSupportedException">Thrown in case of the <see cref="WeightFilter.Z"/>,
        /// which is not supported.</exception>
        private OrderedList<NoiseData> GetFilteredNoiseData(WeightFilter filter)
        {
            // Returns the band data converted to the given weighting. With no bands, an empty list
            // comes back whatever the filter is.
            var noiseData = new OrderedList<NoiseData>();

            if (AcousticData.NoiseData.Count == 0)
            {
                return noiseData;
            }
            if (AcousticData.CorrectionFilterType == filter)
            {
                return AcousticData.NoiseData;
            }

            // The stored levels are first converted back to unweighted. The chosen weighting
            // offset is then added to each band and rounded to a whole decibel.
            var nonFilteredData = Helper.NonFilteredAcousticData(this);
            switch (filter)
            {
            case WeightFilter.None:
                return nonFilteredData;
            case WeightFilter.A:
                foreach (NoiseData data in nonFilteredData)
                {
                    double frequency = data.OctaveBandwidth;
                    noiseData.Add(new NoiseData(
                        frequency,
                        System.Math.Round(data.AcousticPower + Helper.GetValueOfAWeightingFunction(frequency))));
                }
                break;
            case WeightFilter.B:
                foreach (NoiseData data in nonFilteredData)
                {
                    double frequency = data.OctaveBandwidth;
                    noiseData.Add(new NoiseData(
                        frequency,
                        System.Math.Round(data.AcousticPower + Helper.GetValueOfBWeightingFunction(frequency))));
                }
                break;
            case WeightFilter.C:
                foreach (NoiseData data in nonFilteredData)
                {
                    double frequency = data.OctaveBandwidth;
                    noiseData.Add(new NoiseData(
                        frequency,
                        System.Math.Round(data.AcousticPower + Helper.GetValueOfCWeightingFunction(frequency))));
                }
                break;
            case WeightFilter.D:
                foreach (NoiseData data in nonFilteredData)
                {
                    double frequency = data.OctaveBandwidth;
                    noiseData.Add(new NoiseData(
                        frequency,
                        System.Math.Round(data.AcousticPower + Helper.GetValueOfDWeightingFunction(frequency))));
                }
                break;
            // Requesting Z throws, unless the stored data is already Z-weighted or empty, since
            // those cases return earlier.
            case WeightFilter.Z:
                throw new NotSupportedException();
            }

            return noiseData;
        }
        #endregion
    }
}
