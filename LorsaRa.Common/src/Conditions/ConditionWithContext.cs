using LorsaRa.Common.Contexts;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Conditions
{
	/// <summary>
	/// A condition with a context that is passed on to the enclosed condition.
	/// </summary>
	public class ConditionWithContext<T, C> : EnableableCondition<T>, IHaveContextWritable<C>
	{
		private IContext<C> _context;

		/// <summary>
		/// Constructs a new condition with context.
		/// </summary>
		/// <param name="condition">The enclosed condition.</param>
		/// <param name="context">The context.</param>
		/// <param name="isEnabled">Whether the condition is enabled.</param>
		public ConditionWithContext(ICondition<T> condition, IContext<C> context,
			bool isEnabled = false) : base(condition, isEnabled)
		{
			// Set before Name because Name is read from the context; a null context throws.
			Context = context;
			Name = Context.Name;
		}

		/// <summary>
		/// Gets and sets the context.
		/// </summary>
		public IContext<C> Context
		{
			get => _context;
			set
			{
				ValidationHelper.ValidateNonNullArgument(value, "context");
				if (value == _context)
				{
					return;
				}
				// The enclosed condition gets the context only if it accepts one; other conditions
				// ignore it.
				SetValue(nameof(Context), value, ref _context, false);
				if (Condition is IHaveContextWritable<C>)
				{
					(Condition as IHaveContextWritable<C>).Context = value;
				}
			}
		}
	}
}
