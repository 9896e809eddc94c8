using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Physics.Flows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Physics.Noises.Characteristics
{
    /// <summary>
    /// Represents the noise characteristic.
    /// </summary>
    public class Characteristic : ValidStatesBase<double>, ICharacteristic
    {
        #region Nested types

        /// <summary>
        /// Represents the <see cref="IObjectActivator"/> for the <see cref="Characteristic"/>.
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
                var name = data.GetPropertyValue("Name") as IMultiCulture<string>;
                var noiseOrientationTag = data.GetPropertyValue("NoiseDirectionTag") as String;
                // A missing or wrongly typed noises entry arrives as null, and the constructor
                // then throws ArgumentNullException.
                var noises = data.GetPropertyValue("Noises") as Dictionary<double, Noise>;
                return new Characteristic(name, noiseOrientationTag, noises);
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

        private Dictionary<double, Noise> _noises;

        private IMultiCulture<string> _name;

        private string _noiseDirectionTag;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="Characteristic"/> type.
        /// </summary>
        /// <param name="name">
        /// A specified <see cref="IMultiCulture{String}"/> which represents available name translations.
        /// </param>
        /// <param name="noiseOrientationTag">
        /// A specified <see cref="NoiseDirectionTags"/> indicating noise orientation tag.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="name"/> is null.
        /// </exception>
        public Characteristic(IMultiCulture<string> name, string noiseOrientationTag)
            : this(name, noiseOrientationTag, new Dictionary<double, Noise>()) 
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Characteristic"/> type.
        /// </summary>
        /// <param name="name">
        /// A specified <see cref="IMultiCulture{String}"/> which represents available name translations.
        /// </param>
        /// <param name="noiseOrientationTag">
        /// A specified <see cref="NoiseDirectionTags"/> indicating noise orientation tag.
        /// </param>
        /// <param name="noises">A specified <see cref="IDictionary{Double, Noise}"/> which represents a collection with keys as values on flow at which these 
        /// noise values were derived and values as noises.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="name"/> or <paramref name="noises"/> is null.
        /// </exception>
        /// <exception cref="FormatException">
        /// Thrown if <paramref name="noiseOrientationTag"/>value is undefined.
        /// </exception>
        private Characteristic(IMultiCulture<string> name, string noiseOrientationTag, Dictionary<double, Noise> noises)
        {
            ValidationHelper.ValidateNonNullArgument(name, nameof(name));
            ValidationHelper.ValidateNonNullArgument(noises, nameof(noises));

            // The tag must exactly match one of the known direction tags, compared with
            // case-sensitive string equality. Null is rejected unless that list contains null.
            if (!Helper.NoiseDirectionTags.Any(tag => tag == noiseOrientationTag))
            {
                throw new FormatException("Invalid noiseOrientationTagValue: " + noiseOrientationTag + ".");
            }

            // The dictionary is kept by reference, not copied, so later changes made by the caller
            // show through.
            _noises = noises;
            _name = name;
            _noiseDirectionTag = noiseOrientationTag;
            RegisterSubChange(true, Noises, nameof(Noises));
        }

        #endregion

        #region INameDescription

        /// <summary>
        /// Gets the <see cref="string"/> describing the name of this <see cref="INameDescription"/>.
        /// </summary>
        public string Name => _name.Current;

        /// <summary>
        /// Gets the <see cref="string"/> describing the description of this <see cref="INameDescription"/>.
        /// </summary>
        public string Description => string.Empty;

        #endregion

        #region ICharacteristic

        /// <summary>
        /// Gets the <see cref="Noise"/> for the given state.
        /// </summary>
        /// <param name="state">Noise state which has to be on interval &lt;0, 1&gt;.</param>
        /// <returns>Noise characteristic data.</returns>
        public Noise AcousticData(double state)
        {
            Noise characteristic = null;
            // An exact state key wins. Otherwise the noise at state 1 is scaled by 50·log10(state)
            // on every band; state 0.5 lowers each band by about 15.05 dB. If neither key exists,
            // null is returned. A state of 0 gives −∞, and a negative state gives NaN.
            if (!Noises.TryGetValue(state, out characteristic) && Noises.TryGetValue(1d, out characteristic))
            {
                Noise nom = characteristic;
                List<NoiseData> noiseDataList = new List<NoiseData>(nom.AcousticData.NoiseData.Count);
                foreach (NoiseData noiseData in nom.AcousticData.NoiseData)
                {
                    noiseDataList.Add(new NoiseData(noiseData.OctaveBandwidth, noiseData.AcousticPower + 50 * System.Math.Log10(state)));
                }
                // The scaled noise is a new object each time and is not stored in the dictionary.
                characteristic = new Noise(new AcousticData(characteristic.AcousticData.CorrectionFilterType, new OrderedList<NoiseData>(false, noiseDataList)));
            }
            return characteristic;
        }


        /// <summary>
        /// Gets or sets the <see cref="string"/> value indicating the noise direction tag.
        /// </summary>
        public string NoiseDirectionTag
        {
            get
            {
                return _noiseDirectionTag;
            }
            set
            {
                SetValue(nameof(NoiseDirectionTag), _noiseDirectionTag != value, value, ref _noiseDirectionTag);
            }
        }

        /// <summary>
        /// Gets the <see cref="WeightFilter"/> value indicating the correction filter type.
        /// </summary>
        public WeightFilter CorrectionFilterType
        {
            get
            {
                if (Noises == null)
                    return WeightFilter.Undefined;

                // The weighting is taken from whichever noise the dictionary enumerates first. The
                // noises are assumed to share one weighting, since this check does not compare the
                // others.
                var nom = Noises.Values.FirstOrDefault();

                if (nom == null)
                    return WeightFilter.Undefined;

                return nom.AcousticData.CorrectionFilterType;
            }
        }




        #endregion

        #region ValidStatesBase

        /// <summary>
        /// Gets the <see cref="IContainment"/> which represents an object covering a set of valid states it can take.
        /// </summary>
        public override IContainment<double> ValidStates => new EnumerableContainment<double>(_noises.Keys);
        #endregion

        #region Public properties

        /// <summary>
        /// Gets the <see cref="IDictionary{Double, Noise}"/> which represents the acoustic data on defined values of flow.
        /// </summary>
        public Dictionary<double, Noise> Noises
        {
            get
            {
                return _noises;
            }
            private set
            {
                SetValue(nameof(Noises), !ReferenceEquals(value, _noises), value, ref _noises, false);
            }
        }

        #endregion

        #region IHaveAvailableProperties

        /// <summary>
        /// Gets an enumerator of <see cref="IProperty"/>, which represents a set of available properties.
        /// </summary>
        public IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield break;
            }
        }
        #endregion

        #region IHaveMultiCultureName

        /// <summary>
        /// Gets the <see cref="IMultiCulture{String}"/> which represents translation names of this object.
        /// </summary>
        public IMultiCulture<string> MultiCultureName => _name;

        #endregion

        #region Methods

        /// <summary>
        /// Serializes a given <see cref="ISerializationData"/>.
        /// </summary>
        /// <param name="data">The <see cref="ISerializationData"/> which will be serialized.</param>
        public void Serialize(ISerializationData data)
        {
            data.AddDictionary(_noises, nameof(Noises));
            data.Add(_name, nameof(Name), SerializationType.Interface);
            data.Add(_noiseDirectionTag, nameof(NoiseDirectionTag));
        }

        protected override object DoClone(object context)
        {
            Characteristic characteristic = base.DoClone(context) as Characteristic;
            // A shallow clone shares the dictionary with the source. Only a deep clone copies it
            // and clones each noise.
            if (context.DoDeepClone() && _noises != null)
            {
                characteristic._noises = new Dictionary<double, Noise>(_noises.Count);
                foreach (KeyValuePair<double, Noise> keyValue in _noises)
                    characteristic._noises[keyValue.Key] = keyValue.Value.CloneWithContext(context);
            }
            // The name is always cloned, even in a shallow clone.
            characteristic._name = _name.CloneOrDefault(null);
            return characteristic;
        }
        #endregion
    }
}
