using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Conditions
{
	/// <summary>
	/// A condition that has another condition as its parameter.
	/// </summary>
	/// <typeparam name="T">The condition type of this condition.</typeparam>
	/// <typeparam name="I">The condition type of the enclosed condition.</typeparam>
	public abstract class ConditionWithCondition<T, I> : Condition<T>, IConditionWithCondition<T, I>
	{
		private ICondition<I> _condition;

		#region constructors
		public ConditionWithCondition(ICondition<I> condition, string name) : base(name)
		{
			// A null condition is rejected, so only instances built by the parameterless
			// constructor can hold null.
			ValidationHelper.ValidateNonNullArgument(condition, nameof(Condition));
			_condition = condition;
			// Changes inside the enclosed condition are reported as changes of "Condition".
			RegisterSubChange(true, _condition, nameof(Condition));
		}

		protected ConditionWithCondition()
		{
		}
		#endregion

		/// <summary>
		/// Gets and sets the condition.
		/// </summary>
		public ICondition<I> Condition
		{
			get { return _condition; }
			set
			{
				ValidationHelper.ValidateNonNullArgument(value, nameof(Condition));
				SetValue(nameof(Condition), value != _condition, value, ref _condition, true);
			}
		}

		ICondition IConditionWithCondition.Condition
		{
			get => Condition;
			// A condition of another type becomes null and is rejected by the setter.
			set => Condition = value as ICondition<I>;
		}

		/// <summary>
		/// Clears all the recorded values for this condition.
		/// </summary>
		public override void Clear()
		{
			// The null check covers instances built for deserialization before their condition is
			// filled.
			Condition?.Clear();
		}

		/// <summary>
		/// Writes the object contents to the XML.
		/// </summary>
		/// <param name="data">The serialization data.</param>
		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			data.AddReferenceType(_condition, nameof(Condition));
		}

		#region Condition
		/// <summary>
		/// Determines if this condition is always satisfied.
		/// </summary>
		/// <returns>True if yes, false if not or unknown.</returns>
		public override bool IsAlwaysSatisfied()
		{
			// False when no condition is set, so unknown counts as not always satisfied.
			return Condition?.IsAlwaysSatisfied() == true;
		}
		#endregion

		#region DynamicProperties
		protected override object DoClone(object context)
		{
			var retVal = base.DoClone(context) as ConditionWithCondition<T, I>;
			// Deep copy, so the clone does not share the enclosed condition; registered again for
			// the clone.
			retVal._condition = _condition.Clone() as ICondition<I>;
			retVal.RegisterSubChange(true, retVal._condition, "Condition");
			return retVal;
		}
		#endregion

		#region nested types
		/// <summary>
		/// Activator for making new deserialized instances of <see cref="ConditionWithCondition{T, I}"/>.
		/// </summary>
		public abstract new class Activator : Condition<T>.Activator
		{
			public override void FillProperties(IDeserializationData data, object item)
			{
				base.FillProperties(data, item);

				var cwc = item as ConditionWithCondition<T, I>;

				// Cast to the concrete Condition type; any other ICondition implementation becomes
				// null.
				cwc._condition = (data.GetPropertyValue(nameof(Condition)) as Condition<I>);
				cwc.RegisterSubChange(true, cwc._condition, nameof(Condition));
			}
		}
		#endregion
	}

	/// <summary>
	/// A condition that has another condition (of same type) as its parameter.
	/// </summary>
	/// <typeparam name="T">The condition type of this and enclosed conditions.</typeparam>
	public abstract class ConditionWithCondition<T> : ConditionWithCondition<T, T>, IConditionWithCondition<T>
	{
		public ConditionWithCondition(ICondition<T> condition, string name) : base(condition, name)
		{
		}

		protected ConditionWithCondition()
		{
		}
	}
}
