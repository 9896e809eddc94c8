/*
 * Base class for sorts that order list items by the value of one IProperty. Subclasses supply
 * FindOwner, which maps each item to the object the property is read from, along with description
 * text and icon names. Sort builds a Comparer from these and sorts the caller's list in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.Services
{
    public abstract class PropertyValueSortingService : ISortingService
    {
        public PropertyValueSortingService(IProperty property)
        {
            ValidationHelper.ValidateNonNullArgument(property);

            Property = property;
        }

        public abstract string Description { get; }
        public abstract string IconName { get; }

        public abstract object FindOwner(object obj);

        public IProperty Property { get; }

        public virtual void Sort(IList values, System.ComponentModel.ListSortDirection sortDirection)
        {
            Sort(values, new Comparer(Property, sortDirection, FindOwner));
        }

        public abstract string SortDirectionDesription(System.ComponentModel.ListSortDirection sortDirection);

        public abstract string SortDirectionIconName(System.ComponentModel.ListSortDirection sortDirection);
        private void Sort(IList list, IComparer comparer)
        {
            // ArrayList.Adapter wraps the IList without copying it, so the sort rearranges the
            // caller's own list. The sort is not stable, so items with equal values may change
            // order.
            var aList = System.Collections.ArrayList.Adapter(list);
            aList.Sort(comparer);
        }

        /// <summary>
        /// Compares items by the property values of their owners. Items whose owner is null come
        /// first in ascending order.
        /// </summary>
        protected class Comparer : IComparer
        {
            public Comparer(IProperty property,
                            System.ComponentModel.ListSortDirection sortDirection,
                            Func<object, object> findOwner)
            {
                ValidationHelper.ValidateNonNullArgument(findOwner);
                ValidationHelper.ValidateNonNullArgument(property);

                FindOwner = findOwner;
                Property = property;
                SortDirection = sortDirection;
            }

            public Func<object, object> FindOwner { get; }
            public IProperty Property { get; }
            public System.ComponentModel.ListSortDirection SortDirection { get; }

            public int Compare(object x, object y)
            {
                int ret = 0;
                var xOwner = this.FindOwner(x);
                var yOwner = this.FindOwner(y);
                // The owner null checks come first because the property is only read from an owner
                // that is not null.
                if (xOwner is not null && yOwner is not null)
                {
                    object xProp = this.Property[xOwner];
                    object yProp = this.Property[yOwner];

                    // A null property value is not IComparable, so it falls through to the default
                    // comparer, which orders null before any value.
                    if (xProp is IComparable && yProp is IComparable)
                    {
                        ret = (xProp as IComparable).CompareTo(yProp as IComparable);
                    }
                    else
                    {
                        ret = Comparer<object>.Default.Compare(xProp, yProp);
                    }
                }
                else if (xOwner is null && yOwner is null)
                {
                    ret = 0;
                }
                else if (xOwner is null)
                {
                    ret = -1;
                }
                else if (yOwner is null)
                {
                    ret = 1;
                }

                // The direction is applied after every branch, so it also flips the null-owner
                // cases. With x's owner null and y's owner set, -1 becomes 1 in Descending, which
                // places null owners last.
                switch (SortDirection)
                {
                    case System.ComponentModel.ListSortDirection.Ascending:
                        break;

                    case System.ComponentModel.ListSortDirection.Descending:
                        ret *= -1;
                        break;

                    default:
                        // Any value other than the two defined directions throws, and the
                        // exception stops the sort.
                        throw new System.NotSupportedException();
                }

                return ret;
            }
        }
    }
}
