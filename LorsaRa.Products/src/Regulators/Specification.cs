/*
 * Abstract regulator specification, named by the Regulator resource, with a numeric state stored
 * per context in its dynamic properties. A new state is checked against the subclass's ValidStates
 * containment before it is stored, and subclasses also supply a name for each state.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using LorsaRa.Products.Properties;
using LorsaRa.Products.Specifications;

namespace LorsaRa.Products.Regulators
{
	public abstract class Specification : SpecificationBase, ISpecification
	{
		#region public abstract IContainment<double> ValidStates { get; }

		public abstract IContainment<double> ValidStates { get; }

		#endregion



		#region public override string Name => Resources.Regulator;

		public override string Name => Products.Properties.Resources.Regulator;

		#endregion

		#region public new Data Data { get; set; }

		/// <summary>
		/// Gets or sets regulator data.
		/// </summary>
		public new Data Data
		{
			get => base.Data as Data;
			set => base.Data = value;
		}

		#endregion



		#region State {...}

		/// <summary>
		/// Reads the state property keyed for the given context; the cast assumes the stored value
		/// is a double.
		/// </summary>
		public virtual double GetState(string context)
			=> (double)DP.GetValue(Physics.Flows.Helper.StateProperty.ForContext(context), true);

		public virtual void SetState(string context, double state)
		{
			// Rejects any state outside ValidStates before anything is written, so the stored
			// state always stays within the valid set.
			if (!this.ValidStates.Contains(state))
				throw new ArgumentOutOfRangeException("State is not valid");

			DP.SetValue(Physics.Flows.Helper.StateProperty.ForContext(context), state);
		}

		public abstract INameDescription GetStateName(double state);

		#endregion

		protected override IEnumerable<IProductAppearanceFactory> AppearanceFactories
		{
			get {
				yield break;
			}
		}
	}
}
