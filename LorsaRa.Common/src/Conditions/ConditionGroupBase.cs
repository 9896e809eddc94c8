using System;
using System.Collections;
using System.Collections.Generic;

using LorsaRa.Common.Collections;
using LorsaRa.Common.Properties;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Conditions
{
	/// <summary>
	/// A base class for condition groups.
	/// </summary>
	/// <typeparam name="T">The type of the items to check.</typeparam>
	public abstract class ConditionGroupBase<T> : Condition<T>, IConditionGroup<T>
	{
		public ConditionGroupBase() : base(Resources.Group)
		{
		}

		/// <summary>
		/// Gets operation.
		/// </summary>
		public LogicalMultaryOperators Operation => GetOperation();

		/// <summary>
		/// Get true there are any child conditions.
		/// </summary>
		public bool HasChildren => !Children.IsNullOrEmpty();

		/// <summary>
		/// Gets the child conditions.
		/// </summary>
		public IEnumerable<ICondition<T>> Children => ChildrenInternal;

		/// <summary>
		/// Clears all the recorded values for this condition.
		/// </summary>
		public override void Clear()
		{
			foreach (var child in Children)
			{
				child.Clear();
			}
		}

		/// <summary>
		/// Determines is a given item is satisfied.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <returns>True if satisfied, false if not.</returns>
		public override bool IsSatisfied(T item)
		{
			var retVal = true;
			if (Operation == LogicalMultaryOperators.And)
			{
				foreach (var child in Children)
				{
					if (!child.IsSatisfied(item))
					{
						retVal = false;
						break;
					}
				}
			}
			else
			{
				foreach (var child in Children)
				{
					if (child.IsSatisfied(item))
					{
						retVal = true;
						break;
					}
					retVal = false;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Gets the condition as printable string.
		/// </summary>
		/// <returns>Printable string.</returns>
		public override string ToString()
		{
			return $"{Name} ({Children.Count()} {Operation}):\n" +
				   $"{Children.ToText(itemDelimiter:"\n")}";
		}

		/// <summary>
		/// Determines if this condition is always satisfied.
		/// </summary>
		/// <returns>True if yes, false if not or unknown.</returns>
		public override bool IsAlwaysSatisfied()
		{
			foreach (var child in Children)
			{
				if (!child.IsAlwaysSatisfied())
				{
					return false;
				}
			}
			return true;
		}

		#region protected methods
		/// <summary>
		/// Gets the child conditions.
		/// </summary>
		protected abstract IEnumerable<ICondition<T>> ChildrenInternal { get; }

		protected abstract LogicalMultaryOperators GetOperation();
		#endregion
	}
}
