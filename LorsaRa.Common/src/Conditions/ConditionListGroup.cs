/*
 * A composite condition that keeps its child conditions in a change-notifying list, exposed to the
 * base class through ChildrenInternal. RegisterSubChange ties that list to the group under the
 * name "Children". Cloning gives the copy its own list and registers it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Conditions
{
    public abstract class ConditionListGroup<T>:ConditionGroupBase<T>
    {        
        private NotifyChangeList<ICondition<T>> _children;

        public ConditionListGroup()
        {
            	_children = new NotifyChangeList<ICondition<T>>();
            RegisterChildrenChange();
        }

        #region ICompositeCondition Members
        #region ICondition<T> Members

        /// <summary>
        /// Gets the condition elements the composite condition contains.
        /// </summary>
        /// <value>
        /// The condition elements the composite condition contains.
        /// </value>
        protected INotifyChangeList<ICondition<T>> Children { get { return _children; } }
        protected override IEnumerable<ICondition<T>> ChildrenInternal  { get { return _children; } }
        
        #endregion
        #endregion

        #region ICloneable Members

        protected override object DoClone(object context)
        {
            var group = base.DoClone(context) as ConditionListGroup<T>;
            // The clone gets its own list, so later edits to either group's children do not reach
            // the other.
            group._children = new NotifyChangeList<ICondition<T>>(_children.Count, true);
            // The children are copied with notifications suppressed, and RegisterChildrenChange
            // runs only after the copy, so filling the list raises no change events on the new
            // group.
            using (group._children.SuppressChangeNotifications())
                _children.CopyTo(group._children, true);
            group.RegisterChildrenChange();
            return group;
        }

        private void RegisterChildrenChange()
        {
            RegisterSubChange(true, _children, "Children");
        }
        #endregion
    }
}
