using System.Collections.Generic;
using System.ComponentModel;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Conditions
{
	/// <summary>
	/// A condition group with context that is applied to all conditions inside the group that
	/// support context or are nested condition that support context.
	/// </summary>
	public class ConditionGroupWithContext<T> : ConditionGroup<T>, IHaveContextWritable<string>
	{
		private IContext<string> _context;

		/// <summary>
		/// Constructs a new <see cref="ConditionGroupWithContext{T}"/> with a context.
		/// </summary>
		/// <param name="context">The context.</param>
		public ConditionGroupWithContext(IContext<string> context) : base(LogicalMultaryOperators.And)
		{
			Context = context;
			// Children added later get the group context through this handler; children present at
			// construction are set when Context is assigned.
			Children.PropertyChanged += OnChildrenChanged;
			// Reads the property so Context must be set first; a null context has already thrown.
			Name = Context.Name;
		}

		/// <summary>
		/// Gets and sets the context.
		/// </summary>
		public IContext<string> Context
		{
			get => _context;
			set
			{
				ValidationHelper.ValidateNonNullArgument(value, nameof(Context));
				if (value == _context)
				{
					return;
				}
				// Stored before pushing to children so the group already holds the new context
				// while children update.
				SetValue(nameof(Context), value, ref _context, true);
				SetContext(Children, value);
			}
		}

		protected override object DoClone(object context)
		{
			var retVal = base.DoClone(context) as ConditionGroupWithContext<T>;
			// The clone gets a new child list, so children added to it need the handler too.
			retVal.Children.PropertyChanged += retVal.OnChildrenChanged;
			return retVal;
		}

		#region private methods
		private void SetContext(IEnumerable<ICondition<T>> conditions, IContext<string> context)
		{
			foreach (var condition in conditions)
			{
				SetContext(condition, context);
			}
		}

		private void SetContext(ICondition<T> condition, IContext<string> context)
		{
			// Wrappers are unwrapped so a context-aware condition inside them is still reached.
			var c = Helper.Unwrap(condition, false, true);

			// A context-aware condition takes the context and is not searched further, so nested
			// groups under it keep their own context.
			if (c is IHaveContextWritable<string>)
			{
				(c as IHaveContextWritable<string>).Context = context;
			}
			else if (c is IConditionGroup<T>)
			{
				SetContext((c as IConditionGroup<T>).Children, context);
			}
		}

		private void OnChildrenChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var indexedItemsArgs = e as IndexedItemsChangedEventArgs<int>;

			// Only indexed item changes carry the new child; removals and other list events are
			// ignored.
			if (indexedItemsArgs != null)
			{
				if (indexedItemsArgs.NewValue is ICondition<T>)
				{
					SetContext(indexedItemsArgs.NewValue as ICondition<T>, Context);
				}
			}
		}
		#endregion
	}
}
