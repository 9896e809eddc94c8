/*
 * Connection data with an optional pressure characteristic and optional input and output noise
 * characteristics; each one that is set becomes a flow processor. The three static property
 * descriptors, named through resource keys, are appended to the base available properties so the
 * characteristics can be listed and edited. The setters go through SetValue with a
 * reference-inequality check. Serialize, DoClone and the Activator read and write the backing
 * fields directly, so restoring or copying them bypasses SetValue.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Physics.Flows;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Products.Properties;
using IPressureCharacteristic = LorsaRa.Physics.Flows.Characteristics.Pressure.ICharacteristic;
using INoiseCharacteristic = LorsaRa.Physics.Noises.Characteristics.ICharacteristic;

namespace LorsaRa.Products.Specifications.Flows
{
	public class PressureData : ConnectionData
	{
		/// <summary>
		/// One static descriptor per characteristic, each named through a resource key rather than
		/// a literal string; AvailableProperties yields them in this order after the base ones.
		/// </summary>
		public static readonly IProperty PressureCharacteristicProperty =
				Common.PropertyDefinitions.Helper.PropertyOf<PressureData>(
					nameof(PressureCharacteristic), false, false,
					new ResourceValue<string>("Pressure_Characteristic"), null
				),
			InputNoiseCharacteristicProperty =
				Common.PropertyDefinitions.Helper.PropertyOf<PressureData>(
					nameof(InputNoiseCharacteristic), false, false,
					new ResourceValue<string>("NoiseInput_Characteristic"), null
				),
			OutputNoiseCharacteristicProperty =
				Common.PropertyDefinitions.Helper.PropertyOf<PressureData>(
					nameof(OutputNoiseCharacteristic), false, false,
					new ResourceValue<string>("NoiseOutput_Characteristic"), null
				);

		#region public IPressureCharacteristic PressureCharacteristic { get; set; }

		private IPressureCharacteristic _pressureCharacteristic;
		/// <summary>
		/// Gets or sets characteristic of pressure relative dependence. 
		/// If null, characteristic does not affect of any pressure correction.
		/// </summary>
		public IPressureCharacteristic PressureCharacteristic
		{
			get => _pressureCharacteristic;
			// The second argument tells SetValue whether the value changed; it compares
			// references, so assigning the same instance again counts as no change.
			set => SetValue(nameof(PressureCharacteristic), value != _pressureCharacteristic,
				value, ref _pressureCharacteristic);
		}

		#endregion

		#region public INoiseCharacteristic InputNoiseCharacteristic { get; set; }

		private INoiseCharacteristic _inputNoiseCharacteristic;
		/// <summary>
		/// Gets or sets input noise characteristic.
		/// Applies noise to the input valve. 
		/// Required to connect <see cref="INoiseSource"/>.
		/// </summary>
		public INoiseCharacteristic InputNoiseCharacteristic
		{
			get => _inputNoiseCharacteristic;
			set => SetValue(nameof(InputNoiseCharacteristic), value != _inputNoiseCharacteristic,
				value, ref _inputNoiseCharacteristic);
		}

		#endregion

		#region public INoiseCharacteristic OutputNoiseCharacteristic { get; set; }

		private INoiseCharacteristic _outputNoiseCharacteristic;
		/// <summary>
		/// Gets or sets output noise characteristic.
		/// Applies noise to the output valve. 
		/// Required to connect <see cref="INoiseDetector"/>.
		/// </summary>
		public INoiseCharacteristic OutputNoiseCharacteristic
		{
			get => _outputNoiseCharacteristic;
			set => SetValue(nameof(OutputNoiseCharacteristic), value != _outputNoiseCharacteristic,
				value, ref _outputNoiseCharacteristic);
		}

		#endregion



		/// <summary>
		/// Yields processors in a fixed order: pressure first, then output noise, then input noise.
		/// A null characteristic adds nothing, so when all three are null the sequence is empty.
		/// </summary>
		public override IEnumerable<IFlowProcessor> Processors
		{
			get
			{
				// A new processor instance is created on every enumeration, so a caller that
				// enumerates twice gets distinct processors.
				if (PressureCharacteristic != null)
					yield return new LorsaRa.Physics.Flows.Characteristics.Pressure.Processor(PressureCharacteristic);

				if (OutputNoiseCharacteristic != null)
					yield return new LorsaRa.Physics.Noises.Characteristics.Processor(OutputNoiseCharacteristic);

				if (InputNoiseCharacteristic != null)
					yield return new LorsaRa.Physics.Noises.Characteristics.Processor(InputNoiseCharacteristic);
			}
		}



		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				foreach (var p in base.AvailableProperties)
					yield return p;

				yield return PressureCharacteristicProperty;
				yield return InputNoiseCharacteristicProperty;
				yield return OutputNoiseCharacteristicProperty;
			}
		}

		#region overrides

		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);

			// Writes the backing fields under the public property names, which the Activator reads
			// back.
			data.Add(_pressureCharacteristic, nameof(PressureCharacteristic),
				SerializationType.Unknown);
			data.Add(_inputNoiseCharacteristic, nameof(InputNoiseCharacteristic),
				SerializationType.Unknown);
			data.Add(_outputNoiseCharacteristic, nameof(OutputNoiseCharacteristic),
				SerializationType.Unknown);
		}

		protected override object DoClone(object context)
		{
			var copy = base.DoClone(context) as PressureData;

			// Clones each characteristic with the shared clone context and assigns the fields
			// directly, bypassing the SetValue change handling used by the setters.
			copy._pressureCharacteristic = PressureCharacteristic.CloneWithContext(context);
			copy._outputNoiseCharacteristic = OutputNoiseCharacteristic.CloneWithContext(context);
			copy._inputNoiseCharacteristic = InputNoiseCharacteristic.CloneWithContext(context);

			return copy;
		}

		#endregion



		#region class Activator : ConnectionData.Activator

		/// <summary>
		/// Deserialization helper. 
		/// </summary>
		public new class Activator : ConnectionData.Activator
		{
			#region overrides

			public override object CreateObject(IDeserializationData data)
				=> new PressureData();

			/// <summary>
			/// Assigns the fields directly after the base properties. Each as cast leaves a
			/// characteristic null when the stored value is not of the expected type, and a null
			/// characteristic contributes no processor.
			/// </summary>
			public override void FillProperties(IDeserializationData data, object item)
			{
				base.FillProperties(data, item);

				(item as PressureData)._pressureCharacteristic =
					data.GetPropertyValue("PressureCharacteristic") as IPressureCharacteristic;

				(item as PressureData)._outputNoiseCharacteristic =
					data.GetPropertyValue("OutputNoiseCharacteristic") as INoiseCharacteristic;
				
				(item as PressureData)._inputNoiseCharacteristic =
					data.GetPropertyValue("InputNoiseCharacteristic") as INoiseCharacteristic;
			}

			#endregion
		}

		#endregion
	}
}
