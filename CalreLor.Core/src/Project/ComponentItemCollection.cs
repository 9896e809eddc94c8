/*
 * Keeps a list of ComponentItem entries in step with a product content list by rebuilding it when
 * the content changes, when the parent item's Quantity changes or when its product's component
 * flag changes. Each rebuild drops every entry, combines the content entries through Sum with a
 * comparer, and creates one ComponentItem per result with its quantity scaled by the parent's
 * quantity. By default it places ungrouped entries before grouped ones. Listening goes through
 * weak event managers, and the nested collections of discarded entries are unsubscribed.
 * SuppressRegeneration lets callers batch changes into one rebuild, which runs when the last
 * returned handle is disposed.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Data;
using LorsaRa.Products;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace CalreLor.Core.Project
{
    public class ComponentItemCollection : NotifyChangeList<ComponentItem>, IWeakEventListener
    {
        private SuppressHelper? _regenerationSuppressHelper;
        private readonly ComponentItem? _parentItem;
        private readonly SwitchgearItem _switchgearItem;
        private readonly Product.ContentList _containerContent;

        /// <summary>
        /// Has no content list, so Regenerate only clears and the collection stays empty, though it
        /// still listens to the parent item and its product.
        /// </summary>
        public ComponentItemCollection(ComponentItem parentItem)
        {
            ValidationHelper.ValidateNonNullArgument(parentItem, nameof(parentItem));

            this._parentItem = parentItem;
            this._switchgearItem = parentItem.SwitchgearItem;

            this.RegisterEventHandlers(true);
            this.Regenerate();
        }

        public ComponentItemCollection(ComponentItem parentItem, Product.ContentList containerContent)
        {
            ValidationHelper.ValidateNonNullArgument(containerContent, nameof(containerContent));
            ValidationHelper.ValidateNonNullArgument(parentItem, nameof(parentItem));

            this._containerContent = containerContent;
            this._parentItem = parentItem;
            this._switchgearItem = parentItem.SwitchgearItem;

            this.RegisterEventHandlers(true);
            this.Regenerate();
        }

        /// <summary>
        /// Top-level form without a parent: quantities are not scaled, and only content changes
        /// trigger a rebuild.
        /// </summary>
        public ComponentItemCollection(SwitchgearItem switchgearItem, Product.ContentList switchgeaarContent)
        {
            ValidationHelper.ValidateNonNullArgument(switchgeaarContent, "containerContent");
            ValidationHelper.ValidateNonNullArgument(switchgearItem, nameof(switchgearItem));

            this._containerContent = switchgeaarContent;
            this._switchgearItem = switchgearItem;

            this.RegisterEventHandlers(true);
            this.Regenerate();
        }

        /// <summary>
        /// Always reports the event as handled. Content changes rebuild with sorting. Property
        /// changes from the parent are ignored while the collection is empty; a Quantity change
        /// sorts unless the switchgear asks not to, and a change of the product's component flag
        /// rebuilds without sorting.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object? sender, EventArgs e)
        {
            if (sender == this._containerContent)
            {
                this.Regenerate();
                return true;
            }

            if (this.Count > 0)
            {
                if (sender == this._parentItem && e.SinglePropertyName() == "Quantity")
                {
                    this.Regenerate(!this._switchgearItem.GetDoNotSortOnRegenerate());
                }
                else if (sender == this._parentItem!.Item && e.SinglePropertyName() == Helper.IsComponentProperty.Name)
                {
                    this.Regenerate(false);
                }
            }

            return true;
        }

        /// <summary>
        /// Nested calls share one helper and raise its count, so rebuilding stays off until every
        /// handle has been disposed; e.g. two calls need two Dispose calls, after which one rebuild
        /// runs.
        /// </summary>
        public IDisposable SuppressRegeneration()
        {
            if (this._regenerationSuppressHelper != null)
            {
                this._regenerationSuppressHelper.Suppress();
            }
            else
            {
                this._regenerationSuppressHelper = new SuppressHelper(this);
            }

            return this._regenerationSuppressHelper;
        }

        /// <summary>
        /// Matches only on the catalog number property and returns the first entry in list order,
        /// or null.
        /// </summary>
        public ComponentItem? FirstOrDefault(Product product)
        {
            string catalogNumber = product.Value<string>(Helper.CatalogNumberProperty);

            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Item.Value<string>(Helper.CatalogNumberProperty) == catalogNumber)
                {
                    return this[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns without changes while suppressed, leaving the current entries in place.
        /// </summary>
        private void Regenerate(bool sort = true)
        {
            if (this._regenerationSuppressHelper != null)
            {
                return;
            }

            // These entries are about to be discarded, so their nested collections first stop
            // listening to their content and parents.
            foreach (ComponentItem item in Items)
            {
                item.Items?.RegisterEventHandlers(false);
            }

            this.Clear();

            if (this._containerContent == null)
            {
                return;
            }

            // E.g. a parent quantity of 3 and a content entry of quantity 2 give a child
            // ComponentItem with quantity 6; at top level the factor is 1.
            double parentQuantity = this._parentItem == null ? 1 : this._parentItem.Quantity;
            IItemQuantity<Product, double>[] productsSum = ((IEnumerable<IItemQuantity<Product, double>>)this._containerContent).Sum(false, Helper.CatalogNumberAndIsComponentAndNameAndIsVentilationOrHeatingComparer).ToArray();
            List<ComponentItem> items = new List<ComponentItem>(this.Count);

            AddItems(items, parentQuantity, this._switchgearItem, this._parentItem, productsSum);
            RemoveInvalidItems(items, productsSum);

            if (sort)
            {
                // OrderBy is stable, so entries without a group value come first in their earlier
                // order, followed by grouped ones; reading Group here creates and caches each
                // entry's group.
                items = items.OrderBy(i => i.Group?.Value != null ? 1 : -1).ToList();
            }

            foreach (ComponentItem item in items)
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// Regenerate passes an empty list, so an existing entry is found only when two summed
        /// entries are equal under the comparer. The later entry then overwrites the quantity
        /// instead of adding to it, and replaces the product when the earlier product has no
        /// container.
        /// </summary>
        private static void AddItems(IList<ComponentItem> items, double parentQuantity, SwitchgearItem switchgearItem, ComponentItem? parentItem, IItemQuantity<Product, double>[] productsSum)
        {
            foreach (IItemQuantity<Product, double> item in productsSum)
            {
                ComponentItem? existingItem = items.FirstOrDefault(ci => Helper.CatalogNumberAndIsComponentAndNameAndIsVentilationOrHeatingComparer.Equals(ci.Item, item.Item));

                if (existingItem == null)
                {
                    items.Add(new ComponentItem(switchgearItem, parentItem, item.Item, item.Quantity * parentQuantity));
                }
                else
                {
                    if (existingItem.Item.Container.IsNull())
                    {
                        existingItem.Item = item.Item;
                    }

                    existingItem.Quantity = item.Quantity * parentQuantity;
                }
            }
        }

        /// <summary>
        /// Drops the entries whose product has no summed counterpart under the narrower comparer,
        /// which ignores ventilation or heating, and stops their nested collections from listening.
        /// </summary>
        private static void RemoveInvalidItems(IList<ComponentItem> items, IItemQuantity<Product, double>[] productsSum)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (!productsSum.Any(p => Helper.CatalogNumberAndIsComponentAndNameComparer.Equals(p.Item, items[i].Item)))
                {
                    ComponentItem item = items[i];
                    item.Items?.RegisterEventHandlers(false);
                    items.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The empty property name subscribes to changes of every property of the parent item and
        /// its product, and ReceiveWeakEvent then filters them by name.
        /// </summary>
        private void RegisterEventHandlers(bool register)
        {
            if (register)
            {
                if (this._parentItem != null)
                {
                    PropertyChangedEventManager.AddListener(this._parentItem, this, string.Empty);
                    PropertyChangedEventManager.AddListener(this._parentItem.Item, this, string.Empty);
                }

                if (this._containerContent != null)
                {
                    CollectionChangedEventManager.AddListener(this._containerContent, this);
                }
            }
            else
            {
                if (this._parentItem != null)
                {
                    PropertyChangedEventManager.RemoveListener(this._parentItem, this, string.Empty);
                    PropertyChangedEventManager.RemoveListener(this._parentItem.Item, this, string.Empty);
                }

                if (this._containerContent != null)
                {
                    CollectionChangedEventManager.RemoveListener(this._containerContent, this);
                }
            }
        }

        /// <summary>
        /// Counts open suppression handles; while the collection holds a reference to it,
        /// suppression is active.
        /// </summary>
        private class SuppressHelper : IDisposable
        {
            private int _count;
            private ComponentItemCollection? _collection;

            public SuppressHelper(ComponentItemCollection collection)
            {
                ValidationHelper.ValidateNonNullArgument(collection, nameof(collection));

                this._collection = collection;
                this._count = 1;
            }

            public void Dispose()
            {
                if (--this._count <= 0)
                {
                    // The collection's reference is cleared before Regenerate, which would
                    // otherwise return at once because a helper is still set.
                    this._collection!._regenerationSuppressHelper = null;
                    this._collection!.Regenerate();
                    this._collection = null;
                }
            }

            internal void Suppress()
            {
                this._count++;
            }
        }
    }
}
