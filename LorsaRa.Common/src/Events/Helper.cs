/*
 * Extension helpers for reading event arguments that can be nested. A SubPropertyChangedEventArgs
 * wraps the arguments raised by a child object, together with that child (Sender) and the parent's
 * property name, and those inner arguments can themselves be sub-property arguments. Most helpers
 * walk this chain from the outermost wrapper inward and stop at the first non-sub arguments. The
 * other helpers pull names, values and dynamic properties out of specific argument types, build
 * indexer property names, and test indexed item changes or convert them into standard collection
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using LorsaRa.Common.Collections;
using NotifyCollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;
using PropertyChangedEventArgs = LorsaRa.Common.Events.PropertyChangedEventArgs;

namespace LorsaRa.Common.Events
{  
    public static class Helper
    {
    #region IndexedItemsChanged helpers

        /// <summary>
        /// Builds the indexer-style name used for indexed item notifications: index 3 gives
        /// "Item[3]", and a null index gives "Item[]" because string concatenation treats null as
        /// empty.
        /// </summary>
        public static string IndexerName(object index)
        {
            return "Item[" + index + "]";
        }

        /// <summary>
        /// Uses the short type name as the index text, so IndexerName&lt;int&gt;() gives
        /// "Item[Int32]".
        /// </summary>
        public static string IndexerName<T>()
        {
            return IndexerName(typeof(T).Name);
        }

        /// <summary>
        /// True when the event is a sub-property notification raised through the indexed-items
        /// indexer property for T. When item is given, the outermost sub sender must be that same
        /// object reference, or the result is false before the name is checked.
        /// </summary>
        public static bool IsIndexerSubProperty<T>(this EventArgs e, object item = null)
        {
            if (!(item is null) && e.SubSender() != item)
                return false;
            return e.ParentPropertyName() == IndexedItemsChangedEventArgs<T>.IndexerName;
        }


    #endregion


    #region SubProperty helpers

        /// <summary>
        /// Wraps the child's event arguments with the child sender and the parent's property name,
        /// which adds one level to the chain that the other helpers walk.
        /// </summary>
        public static SubPropertyChangedEventArgs ToSubChanged(this EventArgs arguments, string propertyName, object sender)
        {
            return new SubPropertyChangedEventArgs(propertyName, sender, arguments);
        }

        /// <summary>
        /// Returns the Sender of a sub-property arguments object, or null for any other arguments;
        /// only the outermost level is inspected.
        /// </summary>
        public static object SubSender(this EventArgs e)
        {
            object sender = null;
            if (e is SubPropertyChangedEventArgs)
                sender = (e as SubPropertyChangedEventArgs).Sender;
            return sender;
        }

        /// <summary>
        /// Yields the sender of each sub-property level, outermost first. The final non-sub
        /// arguments add nothing because SubSender returns null for them, and levels with a null
        /// sender are skipped.
        /// </summary>
        public static IEnumerable<object> SubSenders(this EventArgs e)
        {
            foreach (var arg in e.Arguments())
            {
                var sender = arg.SubSender();
                if (sender != null)
                    yield return sender;
            }
        }

        /// <summary>
        /// Walks inward one level at a time and compares each level's sender with parent by
        /// reference. It returns false as soon as it reaches a non-sub arguments object, so a null
        /// or plain e gives false.
        /// </summary>
        public static bool SubSendersContains(this EventArgs e, object parent)
        {
            while (e != null)
            {
                object sender = null;
                if (e is SubPropertyChangedEventArgs)
                {
                    var spc = (SubPropertyChangedEventArgs)e;
                    sender = spc.Sender;
                    // Advances before the comparison, so the next iteration inspects the inner
                    // arguments.
                    e = spc.Arguments;
                }
                else
                    return false;

                if (sender == parent)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns only the next inner arguments, or null when e is not a sub-property wrapper;
        /// Arguments relies on this null to end its loop.
        /// </summary>
        public static EventArgs SubArguments(this EventArgs e)
        {
            EventArgs arguments = null;
            if (e is SubPropertyChangedEventArgs)
                arguments = (e as SubPropertyChangedEventArgs).Arguments;
            return arguments;
        }

        /// <summary>
        /// Yields e itself and then each inner arguments object. For a chain outer, inner, plain it
        /// yields all three and ends after the plain one, because SubArguments returns null there;
        /// a null e yields nothing.
        /// </summary>
        public static IEnumerable<EventArgs> Arguments(this EventArgs e)
        {
            while (e != null)
            {
                yield return e;
                e = e.SubArguments();
            }
        }

        /// <summary>
        /// Unwraps to the innermost arguments. A plain e is returned unchanged, and null is
        /// returned if a wrapper's inner Arguments is null.
        /// </summary>
        public static EventArgs LastSubArguments(this EventArgs e)
        {
            while (e is SubPropertyChangedEventArgs)
                e = (e as SubPropertyChangedEventArgs).Arguments;

            return e;
        }

        /// <summary>
        /// Returns the outermost wrapper whose parent property name matches exactly, so callers can
        /// then read that level's sender and inner arguments. Returns null when no level matches or
        /// e is not a wrapper.
        /// </summary>
        public static EventArgs WhereParentPropertyName(this EventArgs e, string parentPropertyName)
        {
            while (e is SubPropertyChangedEventArgs)
            {
                var spc = e as SubPropertyChangedEventArgs;
                if (spc.ParentPropertyName == parentPropertyName)
                    return e;
                else
                    e = spc.Arguments;
            }
            return null;
        }

        /// <summary>
        /// Same search as the single-name overload, but a level matches when its parent property
        /// name is any entry of the array.
        /// </summary>
        public static EventArgs WhereParentPropertyName(this EventArgs e, string[] parentPropertyNames)
        {
            while (e is SubPropertyChangedEventArgs)
            {
                var spc = e as SubPropertyChangedEventArgs;
                if (parentPropertyNames.Contains(spc.ParentPropertyName))
                    return e;
                else
                    e = spc.Arguments;
            }
            return null;
        }

        /// <summary>
        /// Returns the event's dynamic property when it is property itself. If allowDefaultContext
        /// is true and property is not context independent, it also returns it when both share the
        /// same DefaultContextProperty; otherwise it returns null. The event's own property is
        /// returned, not the argument, so callers see which context variant changed.
        /// </summary>
        public static DynamicProperty DynamicProperty(this EventArgs e, DynamicProperty property, bool allowDefaultContext = true)
        {
            var p2 = e.DynamicProperty();
            if (p2 is null)
                return null;

            if (p2 != property && (!allowDefaultContext ||
                property.IsContextIndependent || p2.DefaultContextProperty != property.DefaultContextProperty))
                return null;

            return p2;
        }

        // Converts a IndexedItemsChangedEventArgs<int> into a NotifyCollectionChangedEventArgs
        public static NotifyCollectionChangedEventArgs ToNotifyCollectionChanged(this IndexedItemsChangedEventArgs<int> e)
        {
            NotifyCollectionChangedEventArgs args = null;
            // Any change kind not listed here leaves the result null.
            switch (e.Change)
            {
                case ItemsChanges.Add:
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                                                e.NewValue, e.NewIndex);
                    break;
                case ItemsChanges.Remove:
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                                                e.OldValue, e.OldIndex);
                    break;
                case ItemsChanges.Replace:
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                                                    e.NewValue, e.OldValue, e.NewIndex);
                    break;
                case ItemsChanges.Move:
                    // Move uses the constructor that takes the moved item, its new index and then
                    // its old index.
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move,
                                            e.NewValue, e.NewIndex, e.OldIndex);
                    break;
                case ItemsChanges.Reset:
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                    break;
            }
            return args;
        }

        /// <summary>
        /// Reads the name from standard PropertyChanged or PropertyChanging arguments, including
        /// subclasses, and returns null for any other type.
        /// </summary>
        public static string PropertyName(this EventArgs e)
        {
            string propertyName;
            if (e is System.ComponentModel.PropertyChangedEventArgs)
                propertyName = (e as System.ComponentModel.PropertyChangedEventArgs).PropertyName;
            else if (e is System.ComponentModel.PropertyChangingEventArgs)
                propertyName = (e as System.ComponentModel.PropertyChangingEventArgs).PropertyName;
            else
                propertyName = null;

            return propertyName;
        }

        /// <summary>
        /// Unlike PropertyName, the sub-property check comes first, so any nested notification
        /// yields null, and changing notifications are not read. ViewModelValidator uses this to
        /// pick the validator for the changed property.
        /// </summary>
        public static string SinglePropertyName(this EventArgs e)
        {
            if (e is SubPropertyChangedEventArgs)
                return null;
            else if (e is System.ComponentModel.PropertyChangedEventArgs)
                return (e as System.ComponentModel.PropertyChangedEventArgs).PropertyName;
            else
                return null;
        }

        public static string ParentPropertyName(this EventArgs e)
        {
            string parentPropertyName;
            if (e is SubPropertyChangedEventArgs)
                parentPropertyName = (e as SubPropertyChangedEventArgs).ParentPropertyName;
            else
                parentPropertyName = null;

            return parentPropertyName;
        }

        /// <summary>
        /// Reads Property from the two dynamic-properties argument types; all other arguments give
        /// null.
        /// </summary>
        public static DynamicProperty DynamicProperty(this EventArgs e)
        {
            DynamicProperty property;

            if (e is Collections.DynamicProperties.PropertyChangedEventArgs)
                property = (e as Collections.DynamicProperties.PropertyChangedEventArgs).Property;
            else if (e is Collections.DynamicProperties.SubPropertyChangedEventArgs)
                property = (e as Collections.DynamicProperties.SubPropertyChangedEventArgs).Property;
            else
                property = null;

            return property;
        }

        /// <summary>
        /// Returns HasNewAndOldValue from this library's PropertyChangedEventArgs. Both values are
        /// cast to T even when that flag is false, so T must match whatever the arguments hold. For
        /// other argument types both outputs are default(T) and the result is false.
        /// </summary>
        public static bool Values<T>(this EventArgs e, out T newValue, out T oldValue)
        {
            bool contains;
            if (e is PropertyChangedEventArgs)
            {
                var propertyArgs = e as PropertyChangedEventArgs;

                contains = propertyArgs.HasNewAndOldValue;
                newValue = (T)propertyArgs.NewValue;
                oldValue = (T)propertyArgs.OldValue;
            }
            else
            {
                contains = false;
                newValue = default(T);
                oldValue = default(T);
            }
            return contains;
        }

        /// <summary>
        /// A null e yields false; otherwise the result depends on the change kind, as the private
        /// overload shows.
        /// </summary>
        public static bool IsChangeOfItemAt<T>(this IndexedItemsChangedEventArgs<T> e, T index)
        {
            return e is object && IsChangeOfItemAt<T>(index, e.Change, e.NewIndex, e.OldIndex);
        }

        public static bool IsSubPropertyChange(this EventArgs e)
        {
            return e is SubPropertyChangedEventArgs;
        }

        /// <summary>
        /// Add and Replace touch only the new index, Remove only the old one, and Move both; Reset
        /// and any unlisted kind count as touching every index. Example: a Move from 2 to 5 is a
        /// change of the item at 5 or at 2, but not at 3.
        /// </summary>
        private static bool IsChangeOfItemAt<T>(T index, ItemsChanges change, T newIndex, T oldIndex)
        {
            bool changesIndex = false;
            switch (change)
            {
                case ItemsChanges.Add:
                case ItemsChanges.Replace:
                    changesIndex = EqualityComparer<T>.Default.Equals(index, newIndex);
                    break;

                case ItemsChanges.Remove:
                    changesIndex = EqualityComparer<T>.Default.Equals(index, oldIndex);
                    break;

                case ItemsChanges.Move:
                    changesIndex = EqualityComparer<T>.Default.Equals(index, oldIndex) 
                        || EqualityComparer<T>.Default.Equals(index, newIndex);
                    break;

                default:
                    changesIndex = true;
                    break;
            }
            return changesIndex;
        }

        #endregion

        /// <summary>
        /// True when propertyName is name itself or a path below it ("name.Sub...").
        /// </summary>
        public static bool IsPropertyOrSubPropertyName(string propertyName, string name)
        {
            // Example: ("Size.Width", "Size") is true, but ("SizeX", "Size") is false because the
            // character after the prefix is 'X'. A null propertyName gives false, while a null
            // name throws from StartsWith.
            return propertyName != null && propertyName.StartsWith(name, StringComparison.Ordinal)
                && (propertyName.Length == name.Length || propertyName[name.Length] == '.');
        }
    }
}
