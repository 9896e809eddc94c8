using LorsaRa.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// List of item and related quantity.
    /// </summary>
    /// <typeparam name="I">The 1st type parameter.</typeparam>
    /// <typeparam name="Q">The 2nd type parameter.</typeparam>
    public class ItemQuantityList<I, Q>
        : NotifyChangeList<IItemQuantity<I, Q>>
        where Q : struct
    {
        public ItemQuantityList()
        { }

        public ItemQuantityList(int count)
            : base(count, true)
        { }

        /// <summary>
        /// Gets the quantity of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public IItemQuantity<I, Q> this[I item]
        {
            get
            {
                // This returns the first entry whose Item matches.
                int i = IndexOf(item);
                if (i < 0)
                    return null;

                return this[i];
            }
        }

        /// <summary>
        /// Gets items enumerable.
        /// </summary>
        public IEnumerable<I> QuantifiedItems
        {
            // Items that appear more than once are listed only once.
            get { return this.Select(item => item.Item).Distinct(); }
        }

        /// <summary>
        /// Gets index of the item quantity with the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public int IndexOf(I item)
        {
            // This calls Equals on the stored item, so a stored null Item throws.
            return this.IndexOfFirst(storedItem => storedItem.Item.Equals(item));
        }

        public bool Contains(I item)
        {
            return IndexOf(item) >= 0;
        }

        public IItemQuantity<I, Q> Add(I item, bool writable = false)
        {
            var iq = item.One<I, Q>(writable);
            base.Add(iq);
            return iq;
        }
    }

    /// <summary>
    /// List of item and related quantity that can be changed.
    /// </summary>
    /// <typeparam name="I">The 1st type parameter.</typeparam>
    /// <typeparam name="Q">The 2nd type parameter.</typeparam>
    public class ItemQuantityWritableList<I, Q> : ItemQuantityList<I, Q>
        where Q : struct
    {
        public new IItemQuantity<I, Q> Add(I item, bool writable = true)
        {
            // The writable argument is ignored; entries added here are always writable.
            var iq = item.One<I, Q>(true);
            base.Add(iq);
            return iq;
        }

        public void AddOrAppend(IItemQuantityWritable<I, Q> item, Func<Q, Q, Q> appendFunc, EqualityComparison<I> itemComparison = null)
        {
            // Only the first matching entry is merged. With the sum as appendFunc, an existing
            // quantity 2 and an incoming 3 give 5.
            var wiq = this.FirstOrDefault(i =>
            {
                if (!itemComparison.IsNull())
                    return itemComparison(item.Item, i.Item);
                else
                    return i.Item.Equals(item.Item);
            }) as IItemQuantityWritable<I, Q>;
            // If a match is found but is not writable, the cast yields null and the item is added
            // as a new entry.
            if (!wiq.IsNull())
                wiq.Quantity = appendFunc(wiq.Quantity, item.Quantity);
            else
                base.Add(item);
        }

        public void AddOrAppend(ItemQuantityWritableList<I, Q> list, Func<Q, Q, Q> appendFunc, EqualityComparison<I> itemComparison = null)
        {
            if (list.IsNullOrEmpty())
                return;

            foreach (IItemQuantityWritable<I, Q> item in list)
                AddOrAppend(item, appendFunc, itemComparison);
        }

        /// <summary>
        /// Gets the quantity of the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public new IItemQuantityWritable<I, Q> this[I item]
        {
            get
            {
                int i = IndexOf(item);
                if (i < 0)
                    return null;

                return this[i];
            }
        }

        /// <summary>
        /// Gets the quantity at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public new IItemQuantityWritable<I, Q> this[int index]
        {
            // This returns null when the entry is not writable.
            get { return Items[index] as IItemQuantityWritable<I, Q>; }
        }
    }
}
