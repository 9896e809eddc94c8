/*
 * Models an electric heater whose air temperature rise is the heating power divided by the air's
 * heat-capacity flow (volume flow × density × thermal capacity), scaled by a state in [0, 1].
 * FlowToTemperatureGradient goes forward: from a state and an input flow it returns the rise.
 * ComputeState goes the other way: from a requested temperature it derives the state needed and
 * reports whether full power is enough. Both cap the result at MaximalOutputTemperature when that
 * value is positive. Power and MaximalOutputTemperature are the only persisted values, and
 * Serialize and the nested Activator must use the same keys.
 */
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Physics.Flows.Connections;

namespace LorsaRa.Physics.Flows.Characteristics.Heating.Electric
{
    public class FormulaCharacteristic : ValidStatesBase<double>, ICharacteristic
    {
        private double _power;
        private double _maximalOutputTemperature;
        /// <summary>
        /// States form the closed interval [0, 1], shared by every instance; 0 means off and 1
        /// means full power.
        /// </summary>
        private static DoubleInterval _validStates = new DoubleInterval(0, true, 1, true);

        public static readonly IProperty NameProperty = Common.PropertyDefinitions.Helper.PropertyOfReadOnly<FormulaCharacteristic>(nameof(Name), new ResourceValue<string>(nameof(Name)));
        public static readonly IProperty DescriptionProperty = Common.PropertyDefinitions.Helper.PropertyOfReadOnly<FormulaCharacteristic>(nameof(Description), new ResourceValue<string>(nameof(Description)));
        public static readonly IProperty PowerProperty = Common.PropertyDefinitions.Helper.PropertyOf<FormulaCharacteristic>(nameof(Power), true, false, new ResourceValue<string>("Power_Name"));
        public static readonly IProperty MaximalOutputTemperatureProperty = Common.PropertyDefinitions.Helper.PropertyOf<FormulaCharacteristic>(nameof(MaximalOutputTemperature), true, false, new ResourceValue<string>(nameof(MaximalOutputTemperature)));

		/// <summary>
		/// Power is tagged as watts and MaximalOutputTemperature as kelvin, so values set through
		/// the property system are read in these units.
		/// </summary>
		static FormulaCharacteristic()
        {
			Metadata.Quality[PowerProperty.Metadata] = Common.Qualities.SI.Derived.Watt;
			Metadata.Quality[MaximalOutputTemperatureProperty.Metadata] = Common.Qualities.SI.Base.Kelvin;
        }
        #region IHaveAvailableProperties
        public string Name => ResourceValue<string>.GetValue("ElectricHeatingFormulaCharacteristic_Name");

		public string Description => string.Empty;

		public double MaximalOutputTemperature
		{
			get => _maximalOutputTemperature;
			// The comparison tells SetValue whether the new value differs from the stored one.
			set => SetValue(nameof(MaximalOutputTemperature), _maximalOutputTemperature != value, value, ref _maximalOutputTemperature, false);
		}

        public double Power
        {
            get => _power;
            set => SetValue(nameof(Power), value != _power, value, ref _power, false);
        }

        public override IContainment<double> ValidStates => _validStates;

        /// <summary>
        /// Lists the four editable or displayed properties in a fixed order.
        /// </summary>
        public IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return NameProperty;
                yield return DescriptionProperty;
                yield return PowerProperty;
                yield return MaximalOutputTemperatureProperty;
            }
        }
        #endregion
        #region ICharacteristic
        /// <summary>
        /// Example: power 1000, volume flow 0.1, density 1.2 and capacity 1005 give 1000 / 120.6 ≈
        /// 8.29 at state 1, or ≈ 4.15 at state 0.5.
        /// </summary>
        public double FlowToTemperatureGradient(double state, Flow input)
        {
            double temperature = input.Temperature();
            double airDensity = input.Value<double>(Flows.Helper.AirDensityProperty);
            double thermalCapacity = input.Value<double>(Flows.Helper.ThermalCapacityProperty);
            double tempGradient = ComputeTemperatureGradient(state, Power, input.VolumeFlow(), temperature, airDensity, thermalCapacity);

			// A maximal output temperature of zero or less turns the cap off.
			if (MaximalOutputTemperature > 0)
			{
				// Air that is already hotter than the limit is not heated further. Otherwise the
				// rise is trimmed to reach exactly the limit: input 303, limit 308 and rise 8.29
				// give a rise of 5.
				if (temperature > MaximalOutputTemperature)
				{
					tempGradient = 0;
				}
				else if (temperature + tempGradient > MaximalOutputTemperature)
				{
					tempGradient = MaximalOutputTemperature - temperature;
				}
			}

            return tempGradient;
        }

        /// <summary>
        /// Returns true when the requested temperature can be reached. Otherwise it sets state to 1
        /// and returns false, meaning full power is not enough.
        /// </summary>
        public bool ComputeState(Flow input, double requestedTemperature, out double state)
        {
            double inputTemperature = Flows.Helper.Temperature(input);

            double temperatureGradient = requestedTemperature - inputTemperature;
            // A request at or below the input temperature needs no heating and is always
            // reachable.
            if (temperatureGradient <= 0)
            {
                state = 0;
                return true;
            }

            double airDensity = input.Value<double>(Flows.Helper.AirDensityProperty);
            double thermalCapacity = input.Value<double>(Flows.Helper.ThermalCapacityProperty);
            // The rise at full power (state 1) is the denominator for the required state.
            double tempGradient = ComputeTemperatureGradient(1, Power, input.VolumeFlow(), inputTemperature, airDensity, thermalCapacity);

			// The request is trimmed to the output limit. If the input is already above the limit,
			// the needed rise becomes 0, so the state is 0.
			if (MaximalOutputTemperature > 0 && temperatureGradient + inputTemperature > MaximalOutputTemperature)
			{
				temperatureGradient = System.Math.Max(MaximalOutputTemperature - inputTemperature, 0);
			}

            // Example: a full-power rise of 8.29 and a needed rise of 4 give a state of ≈ 0.48 and
            // true. A needed rise of 10 gives ≈ 1.21, which is clamped to 1 and returns false.
            state = temperatureGradient / tempGradient;
            if (state > 1)
            {
                state = 1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// These keys must match the ones read in Activator.FillProperties.
        /// </summary>
        public void Serialize(ISerializationData data)
        {
            data.AddValueType(this._power, nameof(Power));
            data.AddValueType(this._maximalOutputTemperature, "MaxOutputTemperature");
        }
        #endregion

        #region helper
        /// <summary>
        /// Computes state × power / (volumeFlow × airDensity × thermalCapacity).
        /// </summary>
        private static double ComputeTemperatureGradient(double state, double power, double volumeFlow, double inputTemperature, double airDensity, double thermalCapacity)
        {
            return state * (power / (volumeFlow * airDensity * thermalCapacity));
        }
		#endregion

		/// <summary>
		/// Builds an empty instance, then writes the two fields directly from the stored values, so
		/// the property setters are not called during loading.
		/// </summary>
		public class Activator : IObjectActivator
		{
			public bool CanFillProperties => true;

			public object CreateObject(IDeserializationData data)
			{
				return new FormulaCharacteristic();
			}

			public void FillProperties(IDeserializationData data, object item)
			{
				(item as FormulaCharacteristic)._power = (double)data.GetPropertyValue(nameof(Power));
				(item as FormulaCharacteristic)._maximalOutputTemperature = (double)data.GetPropertyValue("MaxOutputTemperature");
			}
		}
	}
}
