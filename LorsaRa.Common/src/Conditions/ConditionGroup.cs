using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.Properties;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Conditions
{
	/// <summary>
	/// A satisfiable group of child conditions.
	/// </summary>
	/// <typeparam name="T">The type of the items to check with child conditions</typeparam>
	public class ConditionGroup<T> : ConditionGroupBase<T>, IConditionGroupWritable<T>
	{
		#region fields
		/// <summary>
		/// Replaced in DoClone so a clone never shares the child list with its source.
		/// </summary>
		private NotifyChangeList<ICondition<T>> _children;

		/// <summary>
		/// The manually set name and description.
		/// </summary>
		private INameDescription _nameDescription;
		private LogicalMultaryOperators _operation;
		#endregion

		/// <summary>
		/// Constructs a new condition group.
		/// </summary>
		/// <param name="operation">The initial operation.</param>
		public ConditionGroup(LogicalMultaryOperators operation = LogicalMultaryOperators.And)
		{
			_operation = operation;
			_children = new NotifyChangeList<ICondition<T>>();
			// Child list edits bubble up as changes of "Children"; must run again whenever
			// _children is replaced.
			RegisterChildrenChange();
		}

		/// <summary>
		/// Constructs a new condition group with the initial operation as 'and' and with the
		/// give child conditions.
		/// </summary>
		/// <param name="conditions">The child conditions.</param>
		public ConditionGroup(params ICondition<T>[] conditions) : this(LogicalMultaryOperators.And)
		{
			// A null array throws here; a null element is added as is.
			foreach (var c in conditions)
			{
				Children.Add(c);
			}
		}

		#region IConditionGroup methods
		/// <summary>
		/// Gets the name and description if one is set.
		/// </summary>
		public INameDescription NameDescription
		{
			get { return _nameDescription; }
			set
			{
				_nameDescription = value;
				// Name and Description are raised too, since both may derive from the manual name
				// and description; old and new values are not given.
				OnPropertyChanged(nameof(NameDescription), null, null);
				OnPropertyChanged(nameof(Name), null, null);
				OnPropertyChanged("Description", null, null);
			}
		}

		/// <summary>
		/// Gets and sets the operator for this group.
		/// </summary>
		public new LogicalMultaryOperators Operation
		{
			// Reads through the base so the value comes from GetOperation, which returns
			// _operation.
			get { return base.Operation; }
			set
			{
				if (_operation == value)
				{
					return;
				}
				_operation = value;
				OnPropertyChanged(nameof(Operation), null, null);
			}
		}

		#endregion
		#region ConditionGroup
		/// <summary>
		/// Gets the child conditions.
		/// </summary>
		protected sealed override IEnumerable<ICondition<T>> ChildrenInternal => _children;

		IList<ICondition<T>> IChildrenWritable<ICondition<T>>.Children => this.Children;

		public new INotifyChangeList<ICondition<T>> Children => _children;

		/// <summary>
		/// Gets operation.
		/// </summary>
		protected override LogicalMultaryOperators GetOperation()
		{
			return _operation;
		}
		#endregion

		protected override object DoClone(object context)
		{
			var retVal = base.DoClone(context) as ConditionGroup<T>;
			// Clone notifications are suppressed while copying so the copy raises no add events
			// per child.
			retVal._children = new NotifyChangeList<ICondition<T>>(_children.Count, true);
			using (retVal._children.SuppressChangeNotifications(null))
			{
				_children.CopyTo(retVal._children, true);
			}

			// Registered after the list is filled so the copy raises no change notifications.
			retVal.RegisterChildrenChange();
			return retVal;
		}

		#region private methods
		private void RegisterChildrenChange()
		{
			RegisterSubChange(true, _children, "Children");
		}
		#endregion
	}
}
