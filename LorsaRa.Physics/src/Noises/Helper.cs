/*
 * Provides octave-band noise arithmetic and weighting conversions as extension methods on INoise,
 * AcousticData and band lists, and spreads noise along a chain of connections. Levels are combined
 * energetically. Sound power is turned into pressure at a distance using a directional factor. A,
 * B, C and D weighting corrections are computed from each band's frequency and rounded to whole
 * decibels. DistributeNoiseBetweenPorts walks the connections between two ports twice and uses
 * Process to build a running Noise, which it clones onto each flow. The static constructor
 * registers the ambience property that the characteristic accessors use.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using static LorsaRa.Common.Metadata;
using LorsaRa.Common.Qualities;
using LorsaRa.Physics.Flows;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Physics.Noises.Characteristics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Physics.Noises
{
    using Math = System.Math;

    public static class Helper
    {
        #region Public members

        public static readonly DynamicProperty AmbienceNoiseProperty;

        public static readonly Object VolumeFlowAxisKey = Quantities.VolumeFlow;

        public static readonly Object EfficiencyAxisKey = Quantities.Effectivity;

        /// <summary>
        /// The five tag strings are compared with a characteristic's NoiseDirectionTag in Process:
        /// the outlet pair is used on the forward pass and the inlet pair on the backward pass.
        /// </summary>
        public static readonly String InletNoiseTag = "NoiseInlet";

        public static readonly String OutletNoiseTag = "NoiseOutlet";
        
        public static readonly String AmbienceNoiseTag = "NoiseAmbience";

        public static readonly String InletNoiseDampingTag = "NoiseDampingInlet";

        public static readonly String OutletNoiseDampingTag = "NoiseDampingOutlet";

        public static readonly String[] NoiseDirectionTags = new[] { InletNoiseTag, OutletNoiseTag, AmbienceNoiseTag, InletNoiseDampingTag, OutletNoiseDampingTag };

        #endregion

        #region Constructors

        static Helper()
        {
            // Runs once before any member is used, so the property is registered before
            // SetAmbienceNoiseCharacteristic or AmbienceNoiseCharacteristic can read or write it;
            // its default value is a null ICharacteristic.
            AmbienceNoiseProperty = DynamicProperty.Register("AmbienceNoise", default(ICharacteristic), true, null, true);
            // Gives the property's metadata a resource-based display name instead of the raw
            // registration name.
            Name.SetValue(AmbienceNoiseProperty.Metadata, new ResourceValue<String>("NoiseAmbience_Characteristic"));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds b to a band by band, in place. Bands present only in b are ignored and bands
        /// missing from b stay unchanged. Levels are combined energetically (AddLevels), as in
        /// Noise's + operator.
        /// </summary>
        public static void Append(this INoise a, INoise b)
        {
            for (int i = 0; i < a.AcousticData.NoiseData.Count; i++)
            {
                var noiseData = a.AcousticData.NoiseData[i];
                Double value;
                // Bands are matched by OctaveBandwidth, so only frequencies present in both noises
                // change.
                if (b.AcousticData.TryGetAcousticPressure(noiseData.OctaveBandwidth, out value))
                {
                    a.AcousticData[noiseData.OctaveBandwidth] = AddLevels(noiseData.AcousticPower, value);
                }
            }
        }

        /// <summary>
        /// Combines two levels energetically, 10*log10(10^(La/10) + 10^(Lb/10)), e.g. two 50 dB
        /// levels give about 53.01 dB. When both levels are exactly 0, the result stays 0 rather than
        /// becoming 10*log10(2), about 3.01 dB.
        /// </summary>
        internal static double AddLevels(double a, double b)
        {
            return (a == 0 && b == 0) ? 0 : 10 * Math.Log10(Math.Pow(10, a / 10) + Math.Pow(10, b / 10));
        }

        /// <summary>
        /// Subtracts b's level from a's band by band, in place, as a plain decibel difference
        /// rather than an energetic one, and clamps results below zero to 0. For example, 40 minus
        /// 55 stores 0. Bands missing from b are left unchanged.
        /// </summary>
        public static void Substract(this INoise a, INoise b)
        {
            for (int i = 0; i < a.AcousticData.NoiseData.Count; i++)
            {
                var noiseData = a.AcousticData.NoiseData[i];
                Double value;
                if (b.AcousticData.TryGetAcousticPressure(noiseData.OctaveBandwidth, out value))
                {
                    Double diff = a.AcousticData[noiseData.OctaveBandwidth] - value;
                    if (diff < 0)
                    {
                        diff = 0;
                    }
                    a.AcousticData[noiseData.OctaveBandwidth] = diff;
                }
            }
        }

        /// <summary>
        /// Converts the total sound power level to a pressure level at the given distance using L +
        /// 10*log10(Q / (4*pi*r^2)), where Q is the directional factor's numeric enum value. For
        /// example, with Q = 1 and r = 1 the area is about 12.566, which gives a correction of
        /// about -10.99 dB, so 80 dB becomes about 69.01 dB. A distance of 0 returns the total
        /// power unchanged. Distance is not validated here.
        /// </summary>
        public static double TotalAcousticPressure(this INoise noise, DirectionalFactor directionalFactor, double distance)
        {
            if (distance == 0)
            {
                return noise.TotalNoisePower;
            }
            else
            {
                double area = 4 * Math.PI * Math.Pow(distance, 2);
                return noise.TotalNoisePower + 10 * Math.Log10(Convert.ToDouble(directionalFactor) / (area));
            }
        }

        public static INoise ToAcousticPressure(this INoise noise, DirectionalFactor directionalFactor, double distance)
        {
            // Distances below zero are rejected; zero is allowed and handled separately next,
            // because it would give an area of 0 and an infinite correction.
            ValidationHelper.ValidateArgument(distance, 0, ComparisonOperators.GreaterThanEqual, nameof(distance));
            if (distance == 0)
            {
                // A clone is returned so that callers can change the result without touching the
                // source noise.
                return noise.Clone() as INoise;
            }
            var noiseData = new List<NoiseData>();

            double area = (4 * Math.PI) * Math.Pow(distance, 2);

            // The same correction applies to every band, so it is computed once outside the loop.
            double change = 10 * Math.Log10(Convert.ToDouble(directionalFactor) / (area));
            foreach (NoiseData data in noise.AcousticData.NoiseData)
            {
                double acousticPower = data.AcousticPower + change;
                // Bands whose corrected level is zero or negative are stored as 0, so the result
                // never holds negative levels.
                if (acousticPower > 0)
                {
                    noiseData.Add(new NoiseData(data.OctaveBandwidth, acousticPower));
                }
                else
                {
                    noiseData.Add(new NoiseData(data.OctaveBandwidth, 0));
                }
            }
            // The new data keeps the source's weighting filter; only the levels are shifted.
            var newData = new AcousticData(noise.AcousticData.CorrectionFilterType, new OrderedList<NoiseData>(false, noiseData, true));
            return new Noise(newData);
        }

        /// <summary>
        /// Clamps every negative band level to 0 in place. Process calls it after each source or
        /// damping step.
        /// </summary>
        public static void RemoveNegativeValues(this INoise noise)
        {
            for (int i = 0; i < noise.AcousticData.NoiseData.Count; i++)
            {
                var noiseData = noise.AcousticData.NoiseData[i];
                if (noiseData.AcousticPower < 0)
                {
                    noise.AcousticData[noiseData.OctaveBandwidth] = 0;
                }
            }
        }

        public static INoise ToFilteredNoise(this INoise noise, WeightFilter filter)
        {
            // The new AcousticData is tagged with the requested filter, so later conversions know
            // which weighting its levels already carry.
            var noiseData = FilteredNoiseData(noise.AcousticData, filter);
            var acousticData = new AcousticData(filter, noiseData);
            return new Noise(acousticData);
        }

        /// <summary>
        /// Undoes the noise's weighting filter by subtracting the filter correction from each band and
        /// rounding to whole decibels. With no filter the existing list itself is returned, not a
        /// copy. Z throws.
        /// </summary>
        public static OrderedList<NoiseData> NonFilteredAcousticData(this INoise noise)
        {
            WeightFilter correctionFilter = noise.WeightFilter;
            OrderedList<NoiseData> noiseData = noise.AcousticData.NoiseData;
            var newNoiseData = new OrderedList<NoiseData>();
            switch (correctionFilter)
            {
                case WeightFilter.None:
                    // A D-weighted level is corrected the same way as A, B and C, using the D
                    // function. A weighting filter outside the handled values, such as Undefined,
                    // reaches the NotSupportedException.
                    return noiseData;
                case WeightFilter.A:
                    foreach (NoiseData noise2 in noiseData)
                    {
                        double key = noise2.OctaveBandwidth;
                        newNoiseData.Add(new NoiseData(key, Math.Round(noise2.AcousticPower - GetValueOfAWeightingFunction(key))));
                    }
                    return newNoiseData;
                case WeightFilter.B:
                    foreach (NoiseData noise2 in noiseData)
                    {
                        double key = noise2.OctaveBandwidth;
                        newNoiseData.Add(new NoiseData(key, Math.Round(noise2.AcousticPower - GetValueOfBWeightingFunction(key))));
                    }
                    return newNoiseData;
                case WeightFilter.C:
                    foreach (NoiseData noise2 in noiseData)
                    {
                        double key = noise2.OctaveBandwidth;
                        newNoiseData.Add(new NoiseData(key, Math.Round(noise2.AcousticPower - GetValueOfCWeightingFunction(key))));
                    }
                    return newNoiseData;
                case WeightFilter.D:
                    foreach (NoiseData noise2 in noiseData)
                    {
                        double key = noise2.OctaveBandwidth;
                        newNoiseData.Add(new NoiseData(key, Math.Round(noise2.AcousticPower - GetValueOfDWeightingFunction(key))));
                    }
                    return newNoiseData;
                case WeightFilter.Z:
                    throw new NotImplementedException();
                default:
                    throw new NotSupportedException("Current weight filter is invalid");
            }
        }

        public static OrderedList<NoiseData> FilteredNoiseData(this AcousticData acousticData, WeightFilter filter)
        {
            var filteredNoiseData = new OrderedList<NoiseData>();
            // An empty input gives a new empty list, even when the filters differ.
            if (acousticData.NoiseData.Count == 0)
            {
                return filteredNoiseData;
            }
            if (acousticData.CorrectionFilterType == filter)
            {
                // When the data already carries the requested filter, the NoiseData property's
                // list is returned rather than a new one, so changes to the result can reach the
                // source.
                return acousticData.NoiseData;
            }
            // Any existing weighting is first removed, and the target weighting is then added, so
            // converting from A to C goes through unweighted levels.
            OrderedList<NoiseData> nonFilteredNoiceData = acousticData.CreateNonFilteredAcousticData();
            switch (filter)
            {
                case WeightFilter.None:
                    return nonFilteredNoiceData;
                case WeightFilter.A:
                    foreach (NoiseData noiseData in nonFilteredNoiceData)
                    {
                        // Bands at exactly 0 are dropped instead of receiving a correction, so
                        // silent bands do not become negative or non-zero levels. For example,
                        // with A weighting, 70 dB at 125 Hz becomes round(70 - 16) = 54 dB.
                        if (noiseData.AcousticPower != 0)
                        {
                            double key = noiseData.OctaveBandwidth;
                            filteredNoiseData.Add(new NoiseData(key, Math.Round(noiseData.AcousticPower + GetValueOfAWeightingFunction(key))));
                        }
                    }
                    break;
                case WeightFilter.B:
                    foreach (NoiseData noiseData in nonFilteredNoiceData)
                    {
                        if (noiseData.AcousticPower != 0)
                        {
                            double key = noiseData.OctaveBandwidth;
                            filteredNoiseData.Add(new NoiseData(key, Math.Round(noiseData.AcousticPower + GetValueOfBWeightingFunction(key))));
                        }
                    }
                    break;
                case WeightFilter.C:
                    foreach (NoiseData noiseData in nonFilteredNoiceData)
                    {
                        if (noiseData.AcousticPower != 0)
                        {
                            double key = noiseData.OctaveBandwidth;
                            filteredNoiseData.Add(new NoiseData(key, Math.Round(noiseData.AcousticPower + GetValueOfCWeightingFunction(key))));
                        }
                    }
                    break;
                case WeightFilter.D:
                    foreach (NoiseData noiseData in nonFilteredNoiceData)
                    {
                        if (noiseData.AcousticPower != 0)
                        {
                            double key = noiseData.OctaveBandwidth;
                            filteredNoiseData.Add(new NoiseData(key, Math.Round(noiseData.AcousticPower + GetValueOfDWeightingFunction(key))));
                        }
                    }
                    break;
                // A filter not listed in the switch, such as Undefined, falls through to return
                // the empty list.
                case WeightFilter.Z:
                    throw new NotImplementedException();
            }
            return filteredNoiseData;
        }

        /// <summary>
        /// Sums only positive band levels energetically. For example, two bands at 60 dB give
        /// 10*log10(2*10^6), about 63.01 dB. An empty list, or a list with no positive band,
        /// returns 0 instead of the log of zero.
        /// </summary>
        public static double GetTotalNoisePower(this OrderedList<NoiseData> noiseData)
        {
            double totalNoisePower = 0;
            foreach (NoiseData noiseData2 in noiseData)
            {
                if (noiseData2.AcousticPower > 0)
                {
                    totalNoisePower += Math.Pow(10, 0.1 * noiseData2.AcousticPower);
                }
            }
            if (totalNoisePower == 0)
            {
                return 0;
            }
            return 10 * Math.Log10(totalNoisePower);
        }

        [Obsolete]
        public static Boolean SetAmbienceNoiseCharacteristic(this IHaveDynamicProperties item, ICharacteristic characteristic)
        {
            // Returns whatever IHaveDynamicProperties.SetValue reports for the registered ambience
            // property.
            return item.SetValue(AmbienceNoiseProperty, characteristic);
        }

        public static ICharacteristic AmbienceNoiseCharacteristic(this IHaveDynamicProperties item)
        {
            return item.Value<ICharacteristic>(AmbienceNoiseProperty);
        }

        public static IEnumerable<WeightFilter> WeightFilters => Enum.GetValues(typeof(WeightFilter)) as IEnumerable<WeightFilter>;

        /// <summary>
        /// Lists every WeightFilter except Undefined, Z and D; Z has no implementation in the
        /// conversion methods.
        /// </summary>
        public static IEnumerable<WeightFilter> ValidWeightFilters => (Enum.GetValues(typeof(WeightFilter)) as IEnumerable<WeightFilter>).Except(WeightFilter.Undefined, WeightFilter.Z, WeightFilter.D);

        public static IEnumerable<DirectionalFactor> DirectionalFactors => Enum.GetValues(typeof(DirectionalFactor)) as IEnumerable<DirectionalFactor>;

        /// <summary>
        /// Builds a new unweighted Noise on every access, holding fixed per-band A-weighting
        /// corrections at ten band frequencies, so callers may change the returned instance.
        /// </summary>
        public static Noise CorrectionOfWeightFilterA
        {
            get
            {
                var acousticData = new AcousticData(WeightFilter.None);
                acousticData.NoiseData.Add(new NoiseData(16, -56.7));
                acousticData.NoiseData.Add(new NoiseData(63, -26.2));
                acousticData.NoiseData.Add(new NoiseData(125, -16.1));
                acousticData.NoiseData.Add(new NoiseData(250, -8.6));
                acousticData.NoiseData.Add(new NoiseData(500, -3.2));
                acousticData.NoiseData.Add(new NoiseData(1000, 0));
                acousticData.NoiseData.Add(new NoiseData(2000, 1.2));
                acousticData.NoiseData.Add(new NoiseData(4000, 1));
                acousticData.NoiseData.Add(new NoiseData(8000, -1.1));
                acousticData.NoiseData.Add(new NoiseData(16000, -6.6));
                return new Noise(acousticData);
            }
        }

        /// <summary>
        /// Builds a new Noise on every access with the same ten band frequencies, all at 0 dB and
        /// unweighted.
        /// </summary>
        public static Noise ZeroNoise
        {
            get
            {
                var acousticData = new AcousticData(WeightFilter.None);
                acousticData.NoiseData.Add(new NoiseData(16, 0));
                acousticData.NoiseData.Add(new NoiseData(63, 0));
                acousticData.NoiseData.Add(new NoiseData(125, 0));
                acousticData.NoiseData.Add(new NoiseData(250, 0));
                acousticData.NoiseData.Add(new NoiseData(500, 0));
                acousticData.NoiseData.Add(new NoiseData(1000, 0));
                acousticData.NoiseData.Add(new NoiseData(2000, 0));
                acousticData.NoiseData.Add(new NoiseData(4000, 0));
                acousticData.NoiseData.Add(new NoiseData(8000, 0));
                acousticData.NoiseData.Add(new NoiseData(16000, 0));
                return new Noise(acousticData);
            }
        }

        /// <summary>
        /// Evaluates the A-weighting curve for a frequency in hertz; the +2 dB offset brings the
        /// value at 1000 Hz to about 0. The result is rounded to whole decibels, so 125 Hz gives
        /// -16.
        /// </summary>
        public static double GetValueOfAWeightingFunction(double frequency)
        {
            double num1 = Math.Pow(12200, 2) * Math.Pow(frequency, 4);
            double num2 = Math.Pow(frequency, 2) + Math.Pow(20.6, 2);
            double num3 = Math.Sqrt((Math.Pow(frequency, 2) + Math.Pow(107.7, 2)) * (Math.Pow(frequency, 2) + Math.Pow(737.9, 2)));
            double num4 = Math.Pow(frequency, 2) + Math.Pow(12200, 2);
            double a = num1 / (num2 * num3 * num4);
            return Math.Round(2D + 20 * Math.Log10(a), 0);
        }
        /// <summary>
        /// Evaluates the B-weighting curve with its own offset, so 1000 Hz again rounds to 0; the
        /// result is in whole decibels.
        /// </summary>
        public static double GetValueOfBWeightingFunction(double frequency)
        {
            double num1 = Math.Pow(12200, 2) * Math.Pow(frequency, 3);
            double num2 = Math.Pow(frequency, 2) + Math.Pow(20.6, 2);
            double num3 = Math.Sqrt(Math.Pow(frequency, 2) + Math.Pow(158.5, 2));
            double num4 = Math.Pow(frequency, 2) + Math.Pow(12200, 2);
            double a = num1 / (num2 * num3 * num4);
            return Math.Round(0.17 + 20 * Math.Log10(a), 0);
        }
        /// <summary>
        /// Evaluates the C-weighting curve, which has only the low and high poles; 1000 Hz rounds
        /// to 0 and the result is in whole decibels.
        /// </summary>
        public static double GetValueOfCWeightingFunction(double frequency)
        {
            double num1 = Math.Pow(12200, 2) * Math.Pow(frequency, 2);
            double num2 = Math.Pow(frequency, 2) + Math.Pow(20.6, 2);
            double num3 = Math.Pow(frequency, 2) + Math.Pow(12200, 2);
            double a = num1 / (num2 * num3);
            return Math.Round(0.06 + 20 * Math.Log10(a), 0);
        }

        /// <summary>
        /// Evaluates a D-weighting gain from the two fractional terms and converts it to decibels,
        /// rounded to a whole number.
        /// </summary>
        public static double GetValueOfDWeightingFunction(double frequency)
        {
            double weightFunctionH = ((Math.Pow(1037918.48 - Math.Pow(frequency, 2), 2) + 1080768.16 * Math.Pow(frequency, 2)) /
                (Math.Pow(9837328 - Math.Pow(frequency, 2), 2) + 11723776 * Math.Pow(frequency, 2)));
            double weightFunctionD = (frequency / (6.8966888496476e-5)) * Math.Sqrt(weightFunctionH / ((Math.Pow(frequency, 2) + 79919.29) * (Math.Pow(frequency, 2) + 1345600)));
            return Math.Round(20 * Math.Log10(weightFunctionD), 0);
        }

        public static void DistributeNoiseBetweenPorts(IConnectionPort firstPort, IConnectionPort lastPort, String context)
        {
            // Connections come back ordered from firstPort to lastPort; the forward pass relies on
            // this order and the backward pass reverses it.
            IConnection[] connections = firstPort.ConnectionsBetweenPorts(lastPort);

            if (connections.IsNullOrEmpty())
            {
                return;
            }

            Noise noise = null;

            // On the forward pass, outlet sources and outlet damping build up in connection order,
            // and each output flow receives the noise accumulated so far.
            for (int i = 0; i < connections.Length; i++)
            {
                IConnection connection = connections[i];

                var flow = connection.Output.GetFlow(context);
                if (flow == null)
                {
                    // The first connection with no output flow in this context ends the whole
                    // pass, so flows beyond it keep their previous noise.
                    break;
                }

                noise = Process(context, noise, connection, OutletNoiseTag, OutletNoiseDampingTag);
                if (noise != null)
                {
                    // Each flow receives its own clone, because Process keeps changing the running
                    // noise in place with Append and Substract.
                    flow.SetNoise(noise.Clone() as Noise);
                }
            }

            // The running noise is reset so that inlet noise is built independently of the outlet
            // noise from the forward pass.
            noise = null;

            // On the backward pass, inlet sources and damping build up from lastPort towards
            // firstPort, and each input flow receives the result.
            for (int j = connections.Length - 1; j >= 0; j--)
            {
                IConnection connection = connections[j];

                var flow = connection.Input.GetFlow(context);
                if (flow == null)
                {
                    break;
                }

                noise = Process(context, noise, connection, InletNoiseTag, InletNoiseDampingTag);
                if (noise != null)
                {
                    flow.SetNoise(noise.Clone() as Noise);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Applies one connection to the running noise. It uses the first processor whose
        /// characteristic carries either tag and evaluates that characteristic at the connection's
        /// noise state. A tag1 source starts or is energetically added to the noise; a tag2 damping
        /// is subtracted only when noise already exists. Without a matching processor, the noise is
        /// returned unchanged, which may be null.
        /// </summary>
        private static Noise Process(String contextId, Noise noise, IConnection connection, String tag1, String tag2)
        {
            var processor = connection.Processors<Processor>()?.FirstOrDefault(p => p.Characteristic.NoiseDirectionTag == tag1 || p.Characteristic.NoiseDirectionTag == tag2)?.Characteristic;
            if (processor != null)
            {
                double state = Processor.NoiseState(connection, contextId);
                var acousticData = processor.AcousticData(state);

                if (processor.NoiseDirectionTag == tag1)
                {
                    if (noise == null)
                    {
                        // The first source is cloned so that later in-place Append and Substract
                        // calls do not change the characteristic's own data.
                        noise = acousticData.Clone() as Noise;
                    }
                    else
                    {
                        noise.Append(acousticData);
                    }
                }
                else if (processor.NoiseDirectionTag == tag2 && noise != null)
                {
                    noise.Substract(acousticData);
                }
                if (noise != null)
                {
                    // Clamping after each step keeps negative levels from carrying into the next
                    // connection's sum or subtraction.
                    noise.RemoveNegativeValues();
                }
            }

            return noise;
        }

        #endregion
    }
}
