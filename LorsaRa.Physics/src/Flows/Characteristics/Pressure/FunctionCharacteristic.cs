/*
 * Pressure characteristic backed by a single function from volume flow to pressure gradient, plus
 * a nominal state. Its set of valid states is built lazily from the activity flag and the nominal
 * state. A function is handed out only for a state that passes validation, and state 0 always maps
 * to the shared zero-state function and zero-state name. The point-wise evaluation members and
 * Domain throw NotSupportedException, so callers work through the returned function.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Contexts;
using LorsaRa.Math.Functions;
using LorsaRa.Physics.Flows.Characteristics;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Common.Containments;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.Functions.Interpolations;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Physics.Properties;

namespace LorsaRa.Physics.Flows.Characteristics.Pressure
{
	public class FunctionCharacteristic : ValidStatesBase<double>, IVolumeFlowDependantCharacteristic
	{
		private bool _isActive;
		private IFunction1<double, double> _volumeFlowToPressureGradient;
		private double _state;
		private IName _stateName;

		public FunctionCharacteristic(IFunction1<double, double> volumeFlowToPressureGradient, bool isActive, double state = 1.0, IName stateName = null)
		{
			_isActive = isActive;
			_state = state;
			_stateName = stateName;
			ValidationHelper.ValidateNonNullArgument(volumeFlowToPressureGradient, nameof(volumeFlowToPressureGradient));
			_volumeFlowToPressureGradient = volumeFlowToPressureGradient;
		}
		public bool IsActive => _isActive;

		private IContainment<double> _validStates = null;
		/// <summary>
		/// Built once on first access and cached; the fields it depends on are set only in the
		/// constructor.
		/// </summary>
		public override IContainment<double> ValidStates
		{
			get 
			{
				if (_validStates == null)
				{
					// An active characteristic with state 1.0 allows {1.0, 0.0}; an inactive one,
					// or nominal state 0, allows only {1.0} or {0.0} respectively.
					if (IsActive && _state != 0.0)
						_validStates = Common.Containments.Helper.ToContainment<double>(new double[] { _state, 0.0 });
					else
						_validStates = Common.Containments.Helper.ToContainment(_state);
				}
				return _validStates;
			}
		}

		public IFunction1<double, double> VolumeFlowToPressureGradient(double state)
		{
			// Validation runs before the zero check, so state 0 is only accepted when it is among
			// the valid states.
			ValidateState(state);
			if (state == 0.0)
				return Characteristics.Helper.ZeroStateFunction;
			return _volumeFlowToPressureGradient;
		}

		public double FlowToPressureGradient(double state, Flow flow)
		{
			throw new NotSupportedException();
		}

		public double VolumeFlowToPressureGradient(double state, double volumeFlow)
		{
			throw new NotSupportedException();
		}

		public string Name => ResourceValue<string>.GetValue("Pressure_Characteristic");

		public string Description => ResourceValue<string>.GetValue("Pressure_Characteristic");

		public IContainment<double> Domain => throw new NotSupportedException();

		/// <summary>
		/// Yields no properties.
		/// </summary>
		public IEnumerable<Common.PropertyDefinitions.IProperty> AvailableProperties { get { yield break; } }

		protected override IName DoGetStateName(double state)
		{
			if (state == 0.0)
				return Characteristics.Helper.ZeroStateContext;
			// The custom name is used only for the nominal state and only when one was given;
			// other states fall back to the base naming.
			if (state == _state && _stateName != null)
				return _stateName;
			return base.DoGetStateName(state);
		}
	}
}
