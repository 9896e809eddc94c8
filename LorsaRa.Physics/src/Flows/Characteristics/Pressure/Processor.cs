/*
 * Flow property processor that works on the static pressure of flows. For each connection it reads
 * a pressure state stored as a context-specific dynamic property, default 1.0, and asks the
 * characteristic for the pressure gradient at that state for the current flow. Values are read
 * with StaticPressure and written with SetStaticPressureFast. The nested Activator rebuilds the
 * processor from its serialized characteristic.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Physics.Flows.Connections;
using System;
using System.Collections.Generic;

namespace LorsaRa.Physics.Flows.Characteristics.Pressure
{
	public class Processor : FlowPropertyProcessor<ICharacteristic>
	{
		public Processor(ICharacteristic characteristic) : base(characteristic) { }

		/// <summary>
		/// Registered once for all processors; ForContext gives each context its own value of the
		/// same property.
		/// </summary>
		public static readonly DynamicProperty PressureStateProperty =
			DynamicProperty.Register<double>("PressureState", 1.0, false, null, true);

		public static double PressureState(IHaveDynamicProperties item, string context)
			=> item.Value<double>(PressureStateProperty.ForContext(context));

		public static void SetPressureState(IHaveDynamicProperties item, string context, object state)
			=> item.SetValue(PressureStateProperty.ForContext(context), state);

		protected override double GetValue(Flow flow)
			=> flow.StaticPressure();

		protected override void SetValue(Flow flow, double oldValue, double newValue)
			=> flow.SetStaticPressureFast(newValue);

		protected override double GetDifference(Common.Connections.IConnection connection, Flow flow, List<Connections.PropertyValue> ownerValues, string context)
		{
			// The state is read from the connection itself, so each connection in a context can
			// carry its own state.
			var state = PressureState(connection, context);
			return Characteristic.FlowToPressureGradient(state, flow);
		}

		public class Activator : IObjectActivator
		{
			public bool CanFillProperties => false;

			public object CreateObject(IDeserializationData data)
				=> new Processor(data.GetPropertyValue<ICharacteristic>("Characteristic", null));

			public void FillProperties(IDeserializationData data, object item)
				=> throw new NotSupportedException();
		}
	}
}
