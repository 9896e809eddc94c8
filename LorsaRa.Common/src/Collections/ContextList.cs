/*
 * A change-notifying list whose own context is pushed down to its items. Setting Context forwards
 * the value to every contained item, and OnItemContainmentChanged gives each newly added item the
 * current context.
 */
using System;
using LorsaRa.Common.Contexts;
using LorsaRa.Common;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Collections
{
    public class ContextList<T, C> : NotifyChangeList<T>, IHaveContextWritable<C>
       where T : LorsaRa.Common.Contexts.IHaveContextWritable<C>
       where C : IEquatable<C>
    {
        private IContext<C> _context;
        public IContext<C> Context
        {
            get { return _context.ContextOrDefault(); }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, "Context");
                // The shared default context is stored as null. ContextOrDefault in the getter
                // then supplies it, so assigning the default while already at the default returns
                // early.
                if (DefaultContext<C>.Instance.Equals(value))
                    value = null;
                if (_context == value)
                    return;
                // The old value is read through the getter before the field changes, so it reports
                // the default context rather than null.
                var oldContext = Context;
                var newContext = value.ContextOrDefault();
                _context = value;
                OnContextChanged(newContext, oldContext);
            }
        }
        protected virtual void OnContextChanged(IContext<C> newValue, IContext<C> oldValue)
        {
            OnPropertyChanged("Context", newValue, oldValue);
            foreach (var i in this)
                i.Context = Context;
        }
        protected override void OnItemContainmentChanged(int index, T item, bool added)
        {
            base.OnItemContainmentChanged(index, item, added);
            if (added)
                item.Context = Context;
        }
    }
}
