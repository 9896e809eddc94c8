/*
 * Catalog restricted to products in at least one user group, which keeps ItemsCache aligned with
 * Items. Whenever Items changes, PropertyChanged subscriptions move from the old products to the
 * new ones, and any IsFavorited change on a listed product reloads the list. After each load
 * finishes, ItemsCache is edited in place rather than replaced, so it ends up holding the same
 * products as Items.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Text;
using LorsaRa.Data;
using LorsaRa.Products;

namespace CalreLor.Core.ProductCatalogs
{
    public class UserProductCatalog
        : CatalogBase
    {
        public UserProductCatalog(NotifyChangeList<Product> selectedItems)
            : base(selectedItems)
        { }

        public IList<Product> ItemsCache
        {
            get
            {
                return _itemsCache;
            }
        }

        protected override void ReconfigureConditionAndLoadItemsIfNecessary(bool canLoadItems)
        {
            // UserGroupCondition is always included, so Condition is never null here and becomes a
            // group once any other filter applies.
            var conditions = new ICondition<Product>[]
                {
                    new UserGroupCondition(),
                    AdditionalCondition,
                    CreateTextCondition()
                }
                .NonNull()
                .ToArray();

            if (conditions.Length == 0)
                Condition = null;
            else if (conditions.Length == 1)
                Condition = conditions[0];
            else
                Condition = new ConditionGroup<Product>(conditions);

            if (canLoadItems)
                LoadItems();
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == "Items")
            {
                // Unsubscribing from the old products keeps them from reloading this catalog after
                // they leave the list.
                var oldProducts = oldValue as IEnumerable<Product>;
                if (oldProducts != null)
                    foreach (var prod in oldProducts)
                        prod.PropertyChanged -= OnProductPropertyChanged;

                var products = newValue as IEnumerable<Product>;
                if (products != null)
                    foreach (var prod in products)
                        prod.PropertyChanged += OnProductPropertyChanged;
            }
            else if (propertyName == "IsLoadingItems")
            {
                // Syncs only when loading has finished.
                if (IsLoadingItems)
                    return;

                // No items empties the cache.
                if (Items.IsNullOrEmpty())
                {
                    _itemsCache.Clear();
                    return;
                }

                // Walking backwards keeps RemoveAt from shifting entries not yet visited. Example:
                // with a cache of [A,B,C] and Items [C,D], B and A are removed, leaving [C]; the
                // next loop then appends D, giving [C,D].
                for (int i = _itemsCache.Count - 1; i >= 0; i--)
                    if (!Items.Contains(_itemsCache[i]))
                        _itemsCache.RemoveAt(i);

                // New items are appended in reverse of their order in Items; for example, Items
                // [D,E] added to an empty cache gives [E,D].
                for (int i = Items.Count - 1; i >= 0; i--)
                    if (!_itemsCache.Contains(Items[i]))
                        _itemsCache.Add(Items[i]);
            }
        }

        private void OnProductPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any favourite toggle reloads the whole list through the current condition.
            if (e.SinglePropertyName() == "IsFavorited")
                LoadItems();
        }



        #region private fields

        private NotifyChangeList<Product> _itemsCache = new NotifyChangeList<Product>(false);

        #endregion private fields

        public static string UserGroupTag = "UserGroup";

        /// <summary>
        /// Reports that it is not trivially true, and passes a product only when one of its groups
        /// satisfies Helper.IsUserGroup; null Groups fails.
        /// </summary>
        private class UserGroupCondition
            : Condition<Product>
        {
            public override bool IsAlwaysSatisfied()
            {
                return false;
            }

            public override bool IsSatisfied(Product product)
            {
                if (product.Groups == null)
                    return false;

                foreach (var group in product.Groups)
                    if (Helper.IsUserGroup(group))
                        return true;

                return false;
            }
        }

    }
}
